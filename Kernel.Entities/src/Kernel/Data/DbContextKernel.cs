/*
 * EF Core context for the kernel schema: it exposes DbSets for the entities, stamps audit times on
 * each save and builds the model. Every save, sync or async, first runs StampTimes over the change
 * tracker and then hands off to the base save. OnModelCreating maps in this order: two relations
 * with no foreign-key attribute, the primary keys (composite for the link tables), the soft-delete
 * filters on roles, the keys of the exam pieces, and last the shipped reference rows from
 * ShipReferenceRows. That call has to come after the keys because it reads each seeded entity's
 * primary key from the model.
 */
using Kernel.Entities.Administration;
using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Kernel.Entities.Configuration.Micro;
using Kernel.Entities.LaboratoryInformation;
using Kernel.Entities.Security;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Data
{
    public partial class DbContextKernel : DbContext
    {
        /// <summary>
        /// The options, provider and connection included, come from whoever builds or registers the
        /// context. The body adds nothing, so all configuration lives in OnModelCreating and the
        /// save overrides.
        /// </summary>
        public DbContextKernel(DbContextOptions<DbContextKernel> options) : base(options)
        {
        }

        /// <summary>
        /// Services query by these property names. By EF Core convention a table takes its DbSet
        /// property's name unless a [Table] attribute or ToTable says otherwise, so renaming a
        /// property can rename its table. The names mix singular and plural as they stand.
        /// </summary>
        public DbSet<AccessUser> AccessUsers { get; set; }
        public DbSet<Additional> Additionals { get; set; }
        public DbSet<AgreementBranch> AgreementBranches { get; set; }
        public DbSet<AgreementNotification> AgreementNotification { get; set; }
        /// <summary>
        /// This type shares the key column name id_agreement_notification with
        /// AgreementNotification but is a separate entity type, so the same id can exist in both
        /// tables.
        /// </summary>
        public DbSet<AgreementNotificationExpired> AgreementNotificationExpired { get; set; }
        public DbSet<AgreementPaymentPeriod> AgreementPaymentPeriod { get; set; }
        public DbSet<AgreementPayments> AgreementPayments { get; set; }
        public DbSet<AgreementPeriod> AgreementPeriod { get; set; }
        public DbSet<AgreementTestRange> AgreementTestRange { get; set; }
        public DbSet<AgreementTest> AgreementTests { get; set; }
        public DbSet<AgreementTransaction> AgreementTransaction { get; set; }
        public DbSet<Agreement> Agreements { get; set; }
        public DbSet<AnalyteAgeGenderRange> AnalyteAgeGenderRanges { get; set; }
        public DbSet<AnalyteCompute> AnalyteComputes { get; set; }
        public DbSet<AnalyteFreeText> AnalyteFreeText { get; set; }
        public DbSet<AnalyteGroup> AnalyteGroups { get; set; }
        public DbSet<AnalyteNumberAlert> AnalyteNumberAlerts { get; set; }
        public DbSet<AnalyteNumberCustomValue> AnalyteNumberCustomValues { get; set; }
        public DbSet<AnalyteNumber> AnalyteNumbers { get; set; }
        public DbSet<AnalyteOption> AnalyteOptions { get; set; }
        public DbSet<AnalytePrecodedTextAvailable> AnalytePrecodedTextAvailables { get; set; }
        public DbSet<AnalytePrecodedText> AnalytePrecodedTexts { get; set; }
        public DbSet<AnalyteRange> AnalyteRanges { get; set; }
        public DbSet<AnalyteTextAlert> AnalyteTextAlerts { get; set; }
        public DbSet<Analyte> Analytes { get; set; }
        public DbSet<AntibiogramAntibiotic> AntibiogramAntibiotics { get; set; }
        public DbSet<Antibiogram> Antibiograms { get; set; }
        public DbSet<Antibiotic> Antibiotics { get; set; }
        public DbSet<AppCodeMethod> AppCodeMethods { get; set; }
        public DbSet<AppCode> AppCodes { get; set; }
        public DbSet<Area> Areas { get; set; }
        public DbSet<Authentication> Authentications { get; set; }
        public DbSet<BacteriumAntibiogram> BacteriumAntibiograms { get; set; }
        public DbSet<Bacterium> Bacteriums { get; set; }
        /// <summary>
        /// Its id is the first part of the composite keys of PrototypeWorkOrder and
        /// WorkOrderTemplateBaseConfiguration.
        /// </summary>
        public DbSet<BasedConfigurationWorkOrderPrototype> BasedConfigurationWorkOrderPrototype { get; set; }
        public DbSet<BloodType> BloodType { get; set; }
        public DbSet<Branch> Branch { get; set; }
        public DbSet<BranchArea> BranchAreas { get; set; }
        public DbSet<Brand> Brands { get; set; }
        public DbSet<CashFlow> CashFlow { get; set; }
        public DbSet<CashFlowPayments> CashFlowPayments { get; set; }
        public DbSet<CatNom> CatNoms { get; set; }
        public DbSet<CfdiCancellations> CfdiCancellations { get; set; }
        /// <summary>
        /// The set name CfdiMonth differs from its type CfdiMonths, and its key is id_month.
        /// </summary>
        public DbSet<CfdiMonths> CfdiMonth { get; set; }
        public DbSet<CfdiPeriodicity> CfdiPeriodicity { get; set; }
        /// <summary>
        /// Unit 1 (code E48, type unit 1) is shipped, so the identity start puts new units at id 2.
        /// </summary>
        public DbSet<CfdiUnits> CfdiUnits { get; set; }
        /// <summary>
        /// Class 1, code 85121800 under group 1, is shipped; new classes get id 2 onward.
        /// </summary>
        public DbSet<ClasesProductServices> ClasesProductServices { get; set; }
        /// <summary>
        /// Coin 1 (MXN, 2 decimals) is shipped, so new coins start at id 2.
        /// </summary>
        public DbSet<Coins> Coins { get; set; }
        public DbSet<CommercialLine> CommercialLine { get; set; }
        public DbSet<CommonDiscount> CommonDiscount { get; set; }
        public DbSet<CommonDiscountExamExclude> CommonDiscountExamExclude { get; set; }
        public DbSet<CommonDiscountTestCurve> CommonDiscountTestCurves { get; set; }
        public DbSet<Company> Company { get; set; }
        public DbSet<CompanyBusinessName> CompanyBusinessNames { get; set; }
        public DbSet<CompanyCommercialLineExam> CompanyCommercialLineExams { get; set; }
        public DbSet<CompanyCommercialLine> CompanyCommercialLines { get; set; }
        public DbSet<CompanyTurn> CompanyTurn { get; set; }
        public DbSet<ComplexAnalyteCompute> ComplexAnalyteComputes { get; set; }
        public DbSet<ComplexValueAnalyte> ComplexValueAnalytes { get; set; }
        public DbSet<Condition> Conditions { get; set; }
        public DbSet<ConfigurationProfileExam> ConfigurationProfileExams { get; set; }
        public DbSet<CostExam> CostExams { get; set; }
        public DbSet<CultureBacterium> CultureBacteriums { get; set; }
        public DbSet<Culture> Cultures { get; set; }
        public DbSet<DateCut> DateCut { get; set; }
        public DbSet<DepartamentSpecimen> DepartamentSpecimens { get; set; }
        public DbSet<Departament> Departaments { get; set; }
        public DbSet<DetailSample> DetailSamples { get; set; }
        public DbSet<Device> Devices { get; set; }
        public DbSet<Doctor> Doctor { get; set; }
        public DbSet<DoctorSpecialty> DoctorSpecialty { get; set; }
        public DbSet<ExamBranchAreaPrice> ExamBranchAreaPrices { get; set; }
        public DbSet<ExamBranchArea> ExamBranchAreas { get; set; }
        public DbSet<ExamBranchesMaquila> ExamBranchesMaquila { get; set; }
        public DbSet<ExamByAgreement> ExamByAgreement { get; set; }
        public DbSet<ExamIndication> ExamIndication { get; set; }
        public DbSet<ExamMethodMachineModel> ExamMethodMachineModels { get; set; }
        public DbSet<ExamMethod> ExamMethods { get; set; }
        /// <summary>
        /// One row per commercial line and exam pair, because the key covers both ids.
        /// </summary>
        public DbSet<ExamPrice> ExamPrices { get; set; }
        public DbSet<ExamProcess> ExamProcesses { get; set; }
        public DbSet<ExamProductionCost> ExamProductionCosts { get; set; }
        /// <summary>
        /// Same key shape as ExamPrices: at most one seat row per commercial line and exam.
        /// </summary>
        public DbSet<ExamSeat> ExamSeats { get; set; }
        public DbSet<ExamSimpleExam> ExamSimpleExams { get; set; }
        public DbSet<ExamTextAlert> ExamTextAlerts { get; set; }
        public DbSet<Exam> Exams { get; set; }
        public DbSet<ExamsIndications> ExamsIndications { get; set; }
        public DbSet<ExternalLaboratories> ExternalLaboratories { get; set; }
        public DbSet<ExternalLaboratoryTestPrices> ExternalLaboratoryTestPrices { get; set; }
        public DbSet<ExternalLaboratoryTestReceptions> ExternalLaboratoryTestReceptions { get; set; }
        public DbSet<ExternalLaboratoryTests> ExternalLaboratoryTests { get; set; }
        public DbSet<FinancingMethods> FinancingMethods { get; set; }
        public DbSet<Germ> Germs { get; set; }
        public DbSet<GlobalCashFlow> GlobalCashFlow { get; set; }
        public DbSet<IdentificationTest> IdentificationTests { get; set; }
        /// <summary>
        /// Singular set name over the IncomeCashier type, keyed on id_income_cashier.
        /// </summary>
        public DbSet<IncomeCashier> IncomeCashier { get; set; }
        public DbSet<IndicesValuesImageProcedure> IndicesValuesImageProcedure { get; set; }
        public DbSet<InfoAnalyte> InfoAnalytes { get; set; }
        /// <summary>
        /// The set is named Invoice but holds the Invoices type, keyed on id_invoice.
        /// </summary>
        public DbSet<Invoices> Invoice { get; set; }
        public DbSet<InvoiceDetails> InvoiceDetails { get; set; }
        public DbSet<InvoicePaymentComplement> InvoicePaymentComplement { get; set; }
        public DbSet<InvoiceReleated> InvoiceReleated { get; set; }
        public DbSet<InvoiceSettings> InvoiceSettings { get; set; }
        /// <summary>
        /// Rows here are referenced by the second half of PrototypeWorkOrder's composite key.
        /// </summary>
        public DbSet<ItemsClasification> ItemsClasification { get; set; }
        public DbSet<Log> Logs { get; set; }
        public DbSet<LoincEs> LoincEs { get; set; }
        public DbSet<Loinc> Loincs { get; set; }
        public DbSet<Machine> Machine { get; set; }
        public DbSet<MachineModel> MachineModel { get; set; }
        public DbSet<Mapto> Maptos { get; set; }
        public DbSet<Material> Materials { get; set; }
        public DbSet<MatrixConfiguration> MatrixConfiguration { get; set; }
        /// <summary>
        /// Method 1 ("Manual", code MAN) is shipped; new methods get id 2 onward.
        /// </summary>
        public DbSet<Method> Methods { get; set; }
        /// <summary>
        /// The type is named with its namespace because two classes called Sampling exist. Each
        /// maps as its own entity: this one is keyed on id_mic_sampling, the other on id_sampling.
        /// </summary>
        public DbSet<Kernel.Entities.Configuration.Micro.Sampling> MicSamplings { get; set; }
        public DbSet<Morphology> Morphologys { get; set; }
        /// <summary>
        /// Municipality 1 is shipped under state 26, the 26th name in the shipped state list
        /// (Sonora); new municipalities start at id 2.
        /// </summary>
        public DbSet<Municipality> Municipality { get; set; }
        public DbSet<PackageSamplingItems> PackageSamplingItems { get; set; }
        public DbSet<PatientSampleCollectionExam> PatientSampleCollectionExams { get; set; }
        public DbSet<PatientSampleCollection> PatientSampleCollections { get; set; }
        public DbSet<Patient> Patients { get; set; }
        /// <summary>
        /// Ids 1 and 10 are shipped. The identity starts at the largest plus one, 11, so ids 2 to 9
        /// are never handed out on insert.
        /// </summary>
        public DbSet<PayMethod> PayMethod { get; set; }
        public DbSet<PbiReport> PbiReports { get; set; }
        public DbSet<PrecodedText> PrecodedTexts { get; set; }
        public DbSet<PreparationTypeTransport> PreparationTypeTransports { get; set; }
        public DbSet<Price> Price { get; set; }
        public DbSet<PrintedStickerExam> PrintedStickerExams { get; set; }
        public DbSet<PrinterPoint> PrinterPoints { get; set; }
        public DbSet<PrinterTask> PrinterTasks { get; set; }
        public DbSet<Process> Processes { get; set; }
        public DbSet<ProfileCurvePrice> ProfileCurvePrices { get; set; }
        public DbSet<ProfileExamCommercialLines> ProfileExamCommercialLines { get; set; }
        public DbSet<ProfileExam> ProfileExams { get; set; }
        public DbSet<ProfilePrices> ProfilePrices { get; set; }
        public DbSet<Profile> Profiles { get; set; }
        public DbSet<ProfitPercentage> ProfitPercentage { get; set; }
        public DbSet<ProfitTestPercentage> ProfitTestPercentages { get; set; }
        public DbSet<PrototypeWorkOrder> PrototypeWorkOrder { get; set; }
        public DbSet<Quoter> Quoter { get; set; }
        public DbSet<QuoterDeterDetails> QuoterDeterDetails { get; set; }
        public DbSet<QuoterDeterminations> QuoterDeterminations { get; set; }
        public DbSet<QuoterExam> QuoterExam { get; set; }
        public DbSet<QuoterProfile> QuoterProfile { get; set; }
        public DbSet<QuoterTypeSamples> QuoterTypeSamples { get; set; }
        public DbSet<RackAvailable> RackAvailables { get; set; }
        public DbSet<Rack> Racks { get; set; }
        public DbSet<Rate> Rates { get; set; }
        public DbSet<ReferenceAnalytic> ReferenceAnalytics { get; set; }
        public DbSet<ReferenceType> ReferenceTypes { get; set; }
        public DbSet<Resource> Resources { get; set; }
        public DbSet<ReturnReason> ReturnReason { get; set; }
        public DbSet<RoleView> RoleViews { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<Room> Rooms { get; set; }
        public DbSet<SalesAmount> SalesAmount { get; set; }
        public DbSet<SampleMic> SampleMic { get; set; }
        public DbSet<SamplingExam> SamplingExams { get; set; }
        public DbSet<SamplingItem> SamplingItems { get; set; }
        /// <summary>
        /// The namespace-qualified Configuration Sampling, keyed on id_sampling, which is distinct
        /// from MicSamplings.
        /// </summary>
        public DbSet<Kernel.Entities.Configuration.Sampling> Samplings { get; set; }
        public DbSet<SamplingsTime> SamplingsTime { get; set; }
        public DbSet<SectionProcess> SectionProcesses { get; set; }
        /// <summary>
        /// Section 1 is shipped with reception enabled; new sections get id 2 onward.
        /// </summary>
        public DbSet<Section> Sections { get; set; }
        public DbSet<Seller> Seller { get; set; }
        /// <summary>
        /// The set Site holds the Sites type, keyed on id_mic_site.
        /// </summary>
        public DbSet<Sites> Site { get; set; }
        public DbSet<SitesAreas> SitesAreas { get; set; }
        public DbSet<SocialGender> SocialGenders { get; set; }
        public DbSet<SpecialDiscount> SpecialDiscount { get; set; }
        public DbSet<SpecialDiscountTest> SpecialDiscountTest { get; set; }
        public DbSet<Specialty> Specialty { get; set; }
        public DbSet<SpecimenOrigin> SpecimenOrigins { get; set; }
        public DbSet<SpecimenProvenance> SpecimenProvenances { get; set; }
        public DbSet<Specimen> Specimens { get; set; }
        /// <summary>
        /// The 32 shipped states take ids 1 to 32 in list order, so the next inserted state gets id
        /// 33.
        /// </summary>
        public DbSet<State> State { get; set; }
        /// <summary>
        /// The shipped statuses use ids 1–6, 9, 10, 14, 17 and 20, so the identity starts at 21.
        /// The gaps (7, 8, 11–13, 15, 16, 18, 19) stay empty unless a row is inserted with an
        /// explicit id.
        /// </summary>
        public DbSet<Status> Status { get; set; }
        public DbSet<SubSection> SubSections { get; set; }
        /// <summary>
        /// The set name Tariffs_Headers holds the TariffsHeader type, keyed on id_tariff.
        /// </summary>
        public DbSet<TariffsHeader> Tariffs_Headers { get; set; }
        public DbSet<TaxRegimeUseCfdi> TaxRegimeUseCfdi { get; set; }
        /// <summary>
        /// Regimes 1 (601, moral person) and 2 (616, physical person) are shipped; new ones start
        /// at id 3.
        /// </summary>
        public DbSet<TaxRegime> TaxRegimes { get; set; }
        public DbSet<Thermometer> Thermometers { get; set; }
        public DbSet<Time> Times { get; set; }
        public DbSet<Tracking> Trackings { get; set; }
        /// <summary>
        /// The seven shipped analyte types take ids 1 to 7, with 5 flagged is_micro; new types
        /// start at id 8.
        /// </summary>
        public DbSet<TypeAnalyte> TypeAnalytes { get; set; }
        /// <summary>
        /// Document types 1 "I", 2 "P" and 3 "E" are shipped; new ones start at id 4.
        /// </summary>
        public DbSet<TypeDocument> TypeDocument { get; set; }
        public DbSet<TypePrecodedText> TypePrecodedTexts { get; set; }
        public DbSet<TypeRate> TypeRates { get; set; }
        public DbSet<TypeRelationship> TypeRelationship { get; set; }
        public DbSet<TypeSamples> TypeSamples { get; set; }
        public DbSet<TypeTransport> TypeTransports { get; set; }
        public DbSet<UnitConversion> UnitConversions { get; set; }
        public DbSet<Unit> Units { get; set; }
        /// <summary>
        /// Uses 1 (G03) and 2 (S01) are shipped for both kinds of person; new ones start at id 3.
        /// </summary>
        public DbSet<UseCfdi> UseCfdi { get; set; }
        /// <summary>
        /// UserApp rows are keyed by app, user and branch together, so one user can hold one row
        /// per app per branch.
        /// </summary>
        public DbSet<UserApp> UserApps { get; set; }
        public DbSet<UserRole> UserRoles { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<ValuesImageProcedure> ValuesImageProcedure { get; set; }
        public DbSet<View> Views { get; set; }
        public DbSet<WorkOrder> WorkOrder { get; set; }
        public DbSet<WorkOrderAdditional> WorkOrderAdditionals { get; set; }
        public DbSet<WorkOrderDay> WorkOrderDay { get; set; }
        public DbSet<WorkOrderDetail> WorkOrderDetail { get; set; }
        public DbSet<WorkOrderDetailHistory> WorkOrderDetailHistory { get; set; }
        public DbSet<WorkOrderDevolutions> WorkOrderDevolution { get; set; }
        public DbSet<WorkOrderDiscount> WorkOrderDiscount { get; set; }
        public DbSet<WorkOrderDoctors> WorkOrderDoctors { get; set; }
        public DbSet<WorkOrderExam> WorkOrderExam { get; set; }
        public DbSet<WorkOrderExamAnalyte> WorkOrderExamAnalyte { get; set; }
        public DbSet<WorkOrderExamAnalyteHistory> WorkOrderExamAnalyteHistory { get; set; }
        public DbSet<WorkOrderExamAntibiotic> WorkOrderExamAntibiotics { get; set; }
        public DbSet<WorkOrderExamImagenology> WorkOrderExamImagenology { get; set; }
        public DbSet<WorkOrderExamLogs> WorkOrderExamLog { get; set; }
        public DbSet<WorkOrderExamResult> WorkOrderExamResult { get; set; }
        public DbSet<WorkOrderExamResultHistory> WorkOrderExamResultHistory { get; set; }
        public DbSet<WorkOrderExamTubePositionLog> WorkOrderExamTubePositionLogs { get; set; }
        public DbSet<WorkOrderExamTube> WorkOrderExamTubes { get; set; }
        public DbSet<WorkOrderPayments> WorkOrderPayments { get; set; }
        public DbSet<WorkOrderPriority> WorkOrderPriority { get; set; }
        public DbSet<WorkOrderProfile> WorkOrderProfile { get; set; }
        public DbSet<WorkOrderTemplateBaseConfiguration> WorkOrderTemplateBaseConfiguration { get; set; }
        /// <summary>
        /// The set name Work_Order_Logs holds WorkOrderLogs rows, keyed on id_wo_logs.
        /// </summary>
        public DbSet<WorkOrderLogs> Work_Order_Logs { get; set; }

        // The services leave the ICreate/IUpdate timestamps to the context: stamped with the local time on save.
        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            // The stamping runs before the base save so the stamped values are written in the same
            // save. EF Core's parameterless SaveChanges() forwards to this overload with true, so
            // it is covered as well.
            StampTimes();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        /// <summary>
        /// SaveChangesAsync(CancellationToken) forwards here with true, so async saves stamp the
        /// same way; the stamping itself runs synchronously before the awaited save.
        /// </summary>
        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            StampTimes();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// Walks every tracked entry. With automatic change detection on, Entries() first detects
        /// changes, so entities edited in place already show as Modified. Deleted and Unchanged
        /// entries are left alone.
        /// </summary>
        private void StampTimes()
        {
            // Read once so every row stamped in one save shares an identical time: an order and
            // its details added together get the same created_at.
            var now = DateTime.Now;
            foreach (var entry in ChangeTracker.Entries())
            {
                // Only a created_at still at its default (DateTime.MinValue) is replaced, so a
                // value the caller set is kept. For example, an added row carrying yesterday's
                // created_at keeps it but still gets updated_at = now below.
                if (entry.State == EntityState.Added && entry.Entity is Kernel.Entities.ICreate created && created.created_at == default)
                    created.created_at = now;
                // The pattern reads as State is (Added or Modified), then &&. Added rows get
                // updated_at too, so a new row starts with created_at equal to updated_at. With
                // change detection on, the base save picks up the new updated_at on a Modified
                // entry.
                if (entry.State is EntityState.Added or EntityState.Modified && entry.Entity is Kernel.Entities.IUpdate updated)
                    updated.updated_at = now;
            }
        }

        /// <summary>
        /// EF Core builds this model once per context type and caches it, so everything here,
        /// shipped rows included, is fixed when the model is first built, not per context instance.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Relations whose navigation has no [ForeignKey] naming the id column.
            modelBuilder.Entity<SatisfactionQuestionReagent>().HasMany(x => x.AlternativeQuestions).WithOne().HasForeignKey(x => x.id_satisfaction_question_reagent);
            // As on the line above, WithOne() names no navigation back, so each check carries only
            // its id_notification column toward the parent.
            modelBuilder.Entity<Notification>().HasMany(x => x.NotificationChecks).WithOne().HasForeignKey(x => x.id_notification);

            // Keys: every table names its key id_<name>, which EF does not find by itself.
            modelBuilder.Entity<AccessUser>().HasKey(x => new { x.id_section, x.id_user });
            // By EF convention a single integer key like this gets store-generated values: an
            // added row left at 0 receives its id from the database on insert.
            modelBuilder.Entity<Additional>().HasKey(x => x.id_additional);
            modelBuilder.Entity<Agreement>().HasKey(x => x.id_agreement);
            // Composite key, one row per agreement and branch pair. EF generates no values for
            // composite keys, so both ids must be set, and tracking a second row with the same
            // pair throws.
            modelBuilder.Entity<AgreementBranch>().HasKey(x => new { x.id_agreement, x.id_branch });
            modelBuilder.Entity<AgreementNotification>().HasKey(x => x.id_agreement_notification);
            modelBuilder.Entity<AgreementNotificationExpired>().HasKey(x => x.id_agreement_notification);
            // A payment-to-period link; Find takes the values in key order, payment first and then
            // period.
            modelBuilder.Entity<AgreementPaymentPeriod>().HasKey(x => new { x.id_agreement_payment, x.id_agreement_period });
            modelBuilder.Entity<AgreementPayments>().HasKey(x => x.id_agreement_payment);
            modelBuilder.Entity<AgreementPeriod>().HasKey(x => x.id_agreement_period);
            modelBuilder.Entity<AgreementTest>().HasKey(x => x.id_agreement_test);
            modelBuilder.Entity<AgreementTestRange>().HasKey(x => x.id_agreement_test_ranges);
            modelBuilder.Entity<AgreementTransaction>().HasKey(x => x.id_agreement_transaction);
            // AlternativeQuestion has no DbSet property; this call and the relation configured at
            // the top put it in the model.
            modelBuilder.Entity<AlternativeQuestion>().HasKey(x => x.id_alternative_question);
            modelBuilder.Entity<Analyte>().HasKey(x => x.id_analyte);
            modelBuilder.Entity<AnalyteAgeGenderRange>().HasKey(x => x.id_analyte_age_gender_range);
            modelBuilder.Entity<AnalyteCompute>().HasKey(x => x.id_analyte_compute);
            modelBuilder.Entity<AnalyteExamValues>().HasKey(x => x.id_analyte_exam_value);
            modelBuilder.Entity<AnalyteFreeText>().HasKey(x => x.id_analyte_free_text);
            modelBuilder.Entity<AnalyteGroup>().HasKey(x => x.id_analyte_group);
            modelBuilder.Entity<AnalyteNumber>().HasKey(x => x.id_analyte_number);
            modelBuilder.Entity<AnalyteNumberAlert>().HasKey(x => x.id_analyte_number_alert);
            modelBuilder.Entity<AnalyteNumberCustomValue>().HasKey(x => x.id_analyte_number_custom_value);
            modelBuilder.Entity<AnalyteNumberRange>().HasKey(x => x.id_analyte_number_range);
            modelBuilder.Entity<AnalyteOption>().HasKey(x => x.id_analyte_option);
            modelBuilder.Entity<AnalytePrecodedText>().HasKey(x => x.id_analyte_precoded_text);
            modelBuilder.Entity<AnalytePrecodedTextAvailable>().HasKey(x => x.id_analyte_precoded_text_available);
            modelBuilder.Entity<AnalyteRange>().HasKey(x => x.id_analyte_range);
            modelBuilder.Entity<AnalyteTextAlert>().HasKey(x => x.id_analyte_text_alert);
            modelBuilder.Entity<Antibiogram>().HasKey(x => x.id_mic_antibiogram);
            modelBuilder.Entity<AntibiogramAntibiotic>().HasKey(x => x.id_mic_antibiogram_antibiotic);
            modelBuilder.Entity<Antibiotic>().HasKey(x => x.id_mic_antibiotic);
            modelBuilder.Entity<AppCode>().HasKey(x => x.id_app_code);
            modelBuilder.Entity<AppCodeMethod>().HasKey(x => x.id_app_code_method);
            modelBuilder.Entity<AppCodeTextEquivalence>().HasKey(x => x.id_app_code_text_equivalences);
            modelBuilder.Entity<Area>().HasKey(x => x.id_area);
            // Keyed on id_user alone, so the table holds at most one authentication row per user.
            modelBuilder.Entity<Authentication>().HasKey(x => x.id_user);
            modelBuilder.Entity<Bacterium>().HasKey(x => x.id_mic_bacterium);
            modelBuilder.Entity<BacteriumAntibiogram>().HasKey(x => x.id_mic_bacterium_antibiogram);
            modelBuilder.Entity<BasedConfigurationWorkOrderPrototype>().HasKey(x => x.id_based_configuration_work_order_prototype);
            modelBuilder.Entity<BloodType>().HasKey(x => x.id_blood_type);
            modelBuilder.Entity<Branch>().HasKey(x => x.id_branch);
            modelBuilder.Entity<BranchArea>().HasKey(x => x.id_branch_area);
            modelBuilder.Entity<Brand>().HasKey(x => x.id_brand);
            modelBuilder.Entity<CancellationReazonSample>().HasKey(x => x.id_cancellation_reazon_sample);
            modelBuilder.Entity<CancellationsGlobales>().HasKey(x => x.id_cancellation_global);
            modelBuilder.Entity<CashFlow>().HasKey(x => x.id_cash_flow);
            modelBuilder.Entity<CashFlowPayments>().HasKey(x => x.id_cash_flow_payments);
            modelBuilder.Entity<CashFlowWorkOrders>().HasKey(x => x.id_cash_flow_work_order);
            // CatNom is keyed on id_mic_nom, not on a name derived from its type.
            modelBuilder.Entity<CatNom>().HasKey(x => x.id_mic_nom);
            // Cfdi and the Cfdi* types below have no DbSet property; Entity<T>() alone maps them,
            // so code reaches them through Set<T>().
            modelBuilder.Entity<Cfdi>().HasKey(x => x.id_cfdi);
            modelBuilder.Entity<CfdiCancellations>().HasKey(x => x.id_cfdi_cancellation);
            modelBuilder.Entity<CfdiConcepts>().HasKey(x => x.id_cfdi_concept);
            modelBuilder.Entity<CfdiMonths>().HasKey(x => x.id_month);
            modelBuilder.Entity<CfdiPayments>().HasKey(x => x.id_cfdi_payment);
            modelBuilder.Entity<CfdiPeriodicity>().HasKey(x => x.id_periodicity);
            modelBuilder.Entity<CfdiProductsServices>().HasKey(x => x.id_product_service);
            modelBuilder.Entity<CfdiRelated>().HasKey(x => x.id_cfdi_related);
            modelBuilder.Entity<CfdiRetentions>().HasKey(x => x.id_cfdi_retention);
            modelBuilder.Entity<CfdiTaxes>().HasKey(x => x.id_cfdi_tax);
            modelBuilder.Entity<CfdiUnits>().HasKey(x => x.id_unit);
            modelBuilder.Entity<ClasesProductServices>().HasKey(x => x.id_class_product_service);
            modelBuilder.Entity<Coins>().HasKey(x => x.id_coin);
            modelBuilder.Entity<CommercialLine>().HasKey(x => x.id_commercial_line);
            modelBuilder.Entity<CommonDiscount>().HasKey(x => x.id_common_discount);
            // The CommonDiscount link tables here each pair id_common_discount with a branch,
            // commercial line, exam or section, one row per pair.
            modelBuilder.Entity<CommonDiscountBranch>().HasKey(x => new { x.id_common_discount, x.id_branch });
            modelBuilder.Entity<CommonDiscountCommercialLine>().HasKey(x => new { x.id_common_discount, x.id_commercial_line });
            modelBuilder.Entity<CommonDiscountCondition>().HasKey(x => x.id_common_discount_condition);
            modelBuilder.Entity<CommonDiscountExamExclude>().HasKey(x => new { x.id_common_discount, x.id_exam });
            modelBuilder.Entity<CommonDiscountSection>().HasKey(x => new { x.id_common_discount, x.id_section });
            modelBuilder.Entity<CommonDiscountTest>().HasKey(x => x.id_common_discount_test);
            modelBuilder.Entity<CommonDiscountTestCurve>().HasKey(x => x.id_common_discount_test_curve);
            modelBuilder.Entity<Company>().HasKey(x => x.id_company);
            modelBuilder.Entity<CompanyBusinessName>().HasKey(x => x.id_company_business_name);
            modelBuilder.Entity<CompanyCommercialLine>().HasKey(x => x.id_company_commercial_line);
            // This key pairs the company line with id_profile_exam, not id_exam, so one row per
            // line and profile-exam id.
            modelBuilder.Entity<CompanyCommercialLineExam>().HasKey(x => new { x.id_company_commercial_line, x.id_profile_exam });
            modelBuilder.Entity<CompanyStatusChange>().HasKey(x => x.id_company_status_change);
            modelBuilder.Entity<CompanyTurn>().HasKey(x => x.id_company_turn);
            modelBuilder.Entity<ComplexAnalyteCompute>().HasKey(x => x.id_complex_analyte_compute);
            modelBuilder.Entity<ComplexValueAnalyte>().HasKey(x => x.id_complex_value_analyte);
            modelBuilder.Entity<Condition>().HasKey(x => x.id_condition);
            modelBuilder.Entity<ConfigurationProfile>().HasKey(x => x.id_configuration);
            // One row per configuration and exam; ConfigurationProfile, keyed just above, has no
            // DbSet property.
            modelBuilder.Entity<ConfigurationProfileExam>().HasKey(x => new { x.id_configuration, x.id_exam });
            // The key is exam plus id_research_project; MatrixConfiguration below uses the same
            // shape but the column id_research_proyect.
            modelBuilder.Entity<CostExam>().HasKey(x => new { x.id_exam, x.id_research_project });
            modelBuilder.Entity<Culture>().HasKey(x => x.id_mic_culture);
            modelBuilder.Entity<CultureBacterium>().HasKey(x => x.id_mic_culture_bacterium);
            modelBuilder.Entity<DateCut>().HasKey(x => x.id_date_cut);
            modelBuilder.Entity<Departament>().HasKey(x => x.id_departament);
            modelBuilder.Entity<DepartamentSpecimen>().HasKey(x => x.id_departament_specimen);
            modelBuilder.Entity<DetailSample>().HasKey(x => x.id_mic_detail_sample);
            modelBuilder.Entity<Device>().HasKey(x => x.id_device);
            modelBuilder.Entity<Doctor>().HasKey(x => x.id_doctor);
            // A doctor can hold each specialty once, since the pair is the key.
            modelBuilder.Entity<DoctorSpecialty>().HasKey(x => new { x.id_doctor, x.id_specialty });
            modelBuilder.Entity<Exam>().HasKey(x => x.id_exam);
            // This and ExamBranchAreaPrice share the key (id_branch_area, id_exam), so a price row
            // matches its link row by the same pair. Find takes the branch area first.
            modelBuilder.Entity<ExamBranchArea>().HasKey(x => new { x.id_branch_area, x.id_exam });
            modelBuilder.Entity<ExamBranchAreaPrice>().HasKey(x => new { x.id_branch_area, x.id_exam });
            modelBuilder.Entity<ExamBranchesMaquila>().HasKey(x => x.id_exams_branches_maquila);
            modelBuilder.Entity<ExamByAgreement>().HasKey(x => x.id_exam_agreement);
            modelBuilder.Entity<ExamIndication>().HasKey(x => x.id_exam_indication);
            modelBuilder.Entity<ExamMethod>().HasKey(x => x.id_exam_method);
            modelBuilder.Entity<ExamMethodMachineModel>().HasKey(x => x.id_exam_method_machine_model);
            // For ExamPrices, Find takes (id_commercial_line, id_exam) in that order; swapping
            // them looks up a different row.
            modelBuilder.Entity<ExamPrice>().HasKey(x => new { x.id_commercial_line, x.id_exam });
            modelBuilder.Entity<ExamProcess>().HasKey(x => x.id_exam_process);
            modelBuilder.Entity<ExamProductionCost>().HasKey(x => x.id_exam_production_cost);
            // Same key order as ExamPrice, commercial line first.
            modelBuilder.Entity<ExamSeat>().HasKey(x => new { x.id_commercial_line, x.id_exam });
            // An exam can list a given simple exam only once.
            modelBuilder.Entity<ExamSimpleExam>().HasKey(x => new { x.id_exam, x.id_simple_exam });
            modelBuilder.Entity<ExamTextAlert>().HasKey(x => x.id_exam_text_alert);
            // ExamTransport has no DbSet; one row per exam and transport.
            modelBuilder.Entity<ExamTransport>().HasKey(x => new { x.id_exam, x.id_transport });
            modelBuilder.Entity<ExamsIndications>().HasKey(x => new { x.id_exam, x.id_exam_indication });
            modelBuilder.Entity<ExternalLaboratories>().HasKey(x => x.id_external_laboratory);
            modelBuilder.Entity<ExternalLaboratoryTestPrices>().HasKey(x => x.id_external_laboratory_test_price);
            modelBuilder.Entity<ExternalLaboratoryTestReceptions>().HasKey(x => x.id_external_laboratory_test_reception);
            modelBuilder.Entity<ExternalLaboratoryTests>().HasKey(x => x.id_external_laboratory_test);
            modelBuilder.Entity<FinancingMethods>().HasKey(x => x.id_financing_methods);
            // Gender has no DbSet property but is shipped with 1 and 2, so new genders start at 3.
            modelBuilder.Entity<Gender>().HasKey(x => x.id_gender);
            modelBuilder.Entity<Germ>().HasKey(x => x.id_germ);
            modelBuilder.Entity<GlobalCashFlow>().HasKey(x => x.id_global_cash_flow);
            modelBuilder.Entity<GroupView>().HasKey(x => x.id_group_view);
            // Groups has no DbSet property; group 1 is shipped and the shipped product class
            // points at it.
            modelBuilder.Entity<Groups>().HasKey(x => x.id_group);
            modelBuilder.Entity<IdentificationTest>().HasKey(x => x.id_mic_identification_test);
            modelBuilder.Entity<IncomeCashier>().HasKey(x => x.id_income_cashier);
            // IncomeType has no DbSet property; 1 and 3 are shipped, so the identity starts at 4
            // and id 2 is not handed out on insert.
            modelBuilder.Entity<IncomeType>().HasKey(x => x.id_income_type);
            modelBuilder.Entity<IndicesValuesImageProcedure>().HasKey(x => x.id_index_image_procedure);
            modelBuilder.Entity<InfoAnalyte>().HasKey(x => x.id_info_analyte);
            modelBuilder.Entity<InvoiceDetails>().HasKey(x => x.id_invoice_detail);
            modelBuilder.Entity<InvoicePaymentComplement>().HasKey(x => x.id_invoice_payment_complement);
            modelBuilder.Entity<InvoiceReleated>().HasKey(x => x.id_invoice_releated);
            modelBuilder.Entity<InvoiceSettings>().HasKey(x => x.id_invoice_settings);
            modelBuilder.Entity<Invoices>().HasKey(x => x.id_invoice);
            modelBuilder.Entity<ItemsClasification>().HasKey(x => x.id_item_clasification);
            modelBuilder.Entity<Log>().HasKey(x => x.id_log);
            // Loinc and LoincEs below are each keyed on loinc_num, as two separate tables with at
            // most one row per number each.
            modelBuilder.Entity<Loinc>().HasKey(x => x.loinc_num);
            modelBuilder.Entity<LoincEs>().HasKey(x => x.loinc_num);
            modelBuilder.Entity<Machine>().HasKey(x => x.id_machine);
            modelBuilder.Entity<MachineModel>().HasKey(x => x.id_machine_model);
            // Mapto is keyed on the (loinc, map_to) pair, so a code can map to several targets,
            // each once.
            modelBuilder.Entity<Mapto>().HasKey(x => new { x.loinc, x.map_to });
            modelBuilder.Entity<Material>().HasKey(x => x.id_material);
            modelBuilder.Entity<MatrixConfiguration>().HasKey(x => new { x.id_exam, x.id_research_proyect });
            modelBuilder.Entity<Metadata>().HasKey(x => x.id_metadata);
            modelBuilder.Entity<Method>().HasKey(x => x.id_method);
            modelBuilder.Entity<Morphology>().HasKey(x => x.id_mic_morphology);
            modelBuilder.Entity<Municipality>().HasKey(x => x.id_municipality);
            modelBuilder.Entity<Notification>().HasKey(x => x.id_notification);
            modelBuilder.Entity<NotificationCheck>().HasKey(x => x.id_notification_check);
            // One row per sampling and sampling-item pair.
            modelBuilder.Entity<PackageSamplingItems>().HasKey(x => new { x.id_sampling, x.id_sampling_items });
            modelBuilder.Entity<Patient>().HasKey(x => x.id_patient);
            modelBuilder.Entity<PatientSampleCollection>().HasKey(x => x.id_patient_sample_collection);
            modelBuilder.Entity<PatientSampleCollectionExam>().HasKey(x => x.id_patient_sample_collection_exam);
            modelBuilder.Entity<PayMethod>().HasKey(x => x.id_pay_method);
            modelBuilder.Entity<PbiReport>().HasKey(x => x.id_pbi_report);
            modelBuilder.Entity<PrecodedText>().HasKey(x => x.id_precoded_text);
            modelBuilder.Entity<PreparationTypeTransport>().HasKey(x => x.id_preparation_type_transport);
            modelBuilder.Entity<Price>().HasKey(x => x.id_price);
            // A work-order exam appears once per print task.
            modelBuilder.Entity<PrintedStickerExam>().HasKey(x => new { x.id_print_task, x.id_work_order_exam });
            modelBuilder.Entity<PrinterPoint>().HasKey(x => x.id_printer_point);
            modelBuilder.Entity<PrinterTask>().HasKey(x => x.id_printer_task);
            modelBuilder.Entity<Process>().HasKey(x => x.id_process);
            modelBuilder.Entity<Profile>().HasKey(x => x.id_profile);
            modelBuilder.Entity<ProfileCurvePrice>().HasKey(x => x.id_profile_curve_price);
            modelBuilder.Entity<ProfileExam>().HasKey(x => x.id_profile_exam);
            modelBuilder.Entity<ProfileExamCommercialLines>().HasKey(x => x.id_profile_exam_commercial_line);
            modelBuilder.Entity<ProfilePrices>().HasKey(x => x.id_profile_price);
            modelBuilder.Entity<ProfitPercentage>().HasKey(x => x.id_profit_percentage);
            modelBuilder.Entity<ProfitTestPercentage>().HasKey(x => x.id_profit_test_percentage);
            // One row per prototype configuration and item classification.
            modelBuilder.Entity<PrototypeWorkOrder>().HasKey(x => new { x.id_based_configuration_work_order_prototype, x.id_item_clasification });
            modelBuilder.Entity<Quoter>().HasKey(x => x.id_quoter);
            modelBuilder.Entity<QuoterDeterDetails>().HasKey(x => x.id_quoter_deter_detail);
            modelBuilder.Entity<QuoterDeterminations>().HasKey(x => x.id_quoter_determination);
            modelBuilder.Entity<QuoterExam>().HasKey(x => x.id_quoter_exam);
            modelBuilder.Entity<QuoterProfile>().HasKey(x => x.id_quoter_profile);
            modelBuilder.Entity<QuoterTypeSamples>().HasKey(x => x.id_quoter_type_samples);
            modelBuilder.Entity<Rack>().HasKey(x => x.id_rack);
            modelBuilder.Entity<RackAvailable>().HasKey(x => x.id_rack_available);
            modelBuilder.Entity<Rate>().HasKey(x => x.id_rate);
            modelBuilder.Entity<ReferenceAnalytic>().HasKey(x => x.id_reference_analytic);
            modelBuilder.Entity<ReferenceAnalyticGender>().HasKey(x => x.id_reference_analytic_gender);
            modelBuilder.Entity<ReferenceType>().HasKey(x => x.id_reference_type);
            modelBuilder.Entity<Resource>().HasKey(x => x.id_resource);
            modelBuilder.Entity<ResponseSatisfactionSurvey>().HasKey(x => x.id_response_satisfaction_survey);
            modelBuilder.Entity<ReturnReason>().HasKey(x => x.id_return_reason);
            modelBuilder.Entity<Role>().HasKey(x => x.id_role);
            // A soft-deleted RoleView still holds its (id_role, id_view) key, so inserting the
            // same pair again conflicts with that row even though the filter below hides it.
            modelBuilder.Entity<RoleView>().HasKey(x => new { x.id_role, x.id_view });
            modelBuilder.Entity<Room>().HasKey(x => x.id_room);
            modelBuilder.Entity<SalesAmount>().HasKey(x => x.id_sales_amount);
            modelBuilder.Entity<Sample>().HasKey(x => x.id_sample);
            modelBuilder.Entity<SampleMic>().HasKey(x => x.id_mic_sample);
            modelBuilder.Entity<SampleQuiz>().HasKey(x => x.id_sample_quiz);
            // The two Sampling types are told apart by namespace and keyed on different columns.
            modelBuilder.Entity<Kernel.Entities.Configuration.Sampling>().HasKey(x => x.id_sampling);
            modelBuilder.Entity<Kernel.Entities.Configuration.Micro.Sampling>().HasKey(x => x.id_mic_sampling);
            modelBuilder.Entity<SamplingExam>().HasKey(x => x.id_sampling_exam);
            modelBuilder.Entity<SamplingItem>().HasKey(x => x.id_sampling_item);
            modelBuilder.Entity<SamplingsTime>().HasKey(x => x.id_sampling_time);
            modelBuilder.Entity<SatisfactionQuestion>().HasKey(x => x.id_satisfaction_question);
            modelBuilder.Entity<SatisfactionQuestionReagent>().HasKey(x => x.id_satisfaction_question_reagent);
            modelBuilder.Entity<Section>().HasKey(x => x.id_section);
            // Find takes the process first and then the section, the reverse of the set's name.
            modelBuilder.Entity<SectionProcess>().HasKey(x => new { x.id_process, x.id_section });
            modelBuilder.Entity<Seller>().HasKey(x => x.id_seller);
            modelBuilder.Entity<Sites>().HasKey(x => x.id_mic_site);
            modelBuilder.Entity<SitesAreas>().HasKey(x => x.id_mic_site_area);
            modelBuilder.Entity<SocialGender>().HasKey(x => x.id_social_gender);
            // SourceOrganization is the one entity here keyed on a column named plain id.
            modelBuilder.Entity<SourceOrganization>().HasKey(x => x.id);
            modelBuilder.Entity<SpecialDiscount>().HasKey(x => x.id_special_discount);
            modelBuilder.Entity<SpecialDiscountTest>().HasKey(x => x.id_special_discount_test);
            modelBuilder.Entity<Specialty>().HasKey(x => x.id_specialty);
            modelBuilder.Entity<Specimen>().HasKey(x => x.id_specimen);
            modelBuilder.Entity<SpecimenOrigin>().HasKey(x => x.id_specimen_origin);
            modelBuilder.Entity<SpecimenProvenance>().HasKey(x => x.id_specimen_provenance);
            modelBuilder.Entity<State>().HasKey(x => x.id_state);
            // Status is keyed on id_estatus; the shipped rows fill both name and nombre with the
            // same text.
            modelBuilder.Entity<Status>().HasKey(x => x.id_estatus);
            modelBuilder.Entity<SubSection>().HasKey(x => x.id_subsection);
            modelBuilder.Entity<TariffsHeader>().HasKey(x => x.id_tariff);
            modelBuilder.Entity<TaxRegime>().HasKey(x => x.id_tax_regime);
            modelBuilder.Entity<TaxRegimeUseCfdi>().HasKey(x => new { x.id_use_cfdi, x.id_tax_regime });
            modelBuilder.Entity<Thermometer>().HasKey(x => x.id_thermometer);
            modelBuilder.Entity<Time>().HasKey(x => x.id_time);
            modelBuilder.Entity<Tracking>().HasKey(x => x.id_tracking);
            modelBuilder.Entity<Transport>().HasKey(x => x.id_transport);
            // The six shipped transaction kinds take ids 1 to 6 in list order (Examen 1 … Crédito
            // 6), so new kinds start at 7.
            modelBuilder.Entity<TypeAgreementTransaction>().HasKey(x => x.id_type_agreement_transaction);
            modelBuilder.Entity<TypeAnalyte>().HasKey(x => x.id_type_analyte);
            modelBuilder.Entity<TypeDocument>().HasKey(x => x.id_type_document);
            modelBuilder.Entity<TypePrecodedText>().HasKey(x => x.id_type_precoded_text);
            modelBuilder.Entity<TypeRate>().HasKey(x => x.id_type_rate);
            modelBuilder.Entity<TypeRelationship>().HasKey(x => x.id_type_releationship);
            modelBuilder.Entity<TypeSamples>().HasKey(x => x.id_mic_type_sample);
            modelBuilder.Entity<TypeTransport>().HasKey(x => x.id_type_transport);
            modelBuilder.Entity<TypeUnits>().HasKey(x => x.id_type_unit);
            modelBuilder.Entity<Unit>().HasKey(x => x.id_unit);
            modelBuilder.Entity<UnitConversion>().HasKey(x => x.id_unit_conversion);
            modelBuilder.Entity<UseCfdi>().HasKey(x => x.id_use_cfdi);
            modelBuilder.Entity<User>().HasKey(x => x.id_user);
            // A three-part key: the same user may appear once for each app and branch combination.
            modelBuilder.Entity<UserApp>().HasKey(x => new { x.app_id, x.user_id, x.branch_id });
            // Like RoleView, a soft-deleted UserRole keeps its (id_role, id_user) key, so the same
            // pair cannot be inserted anew while it remains.
            modelBuilder.Entity<UserRole>().HasKey(x => new { x.id_role, x.id_user });
            modelBuilder.Entity<ValuesImageProcedure>().HasKey(x => x.id_values_image_procedure);
            modelBuilder.Entity<View>().HasKey(x => x.id_view);
            modelBuilder.Entity<WorkOrder>().HasKey(x => x.id_work_order);
            modelBuilder.Entity<WorkOrderAdditional>().HasKey(x => x.id_work_order_additional);
            modelBuilder.Entity<WorkOrderDay>().HasKey(x => x.id_work_order_day);
            modelBuilder.Entity<WorkOrderDetail>().HasKey(x => x.id_work_order_detail);
            modelBuilder.Entity<WorkOrderDetailHistory>().HasKey(x => x.id_work_order_detail_history);
            modelBuilder.Entity<WorkOrderDevolutions>().HasKey(x => x.id_work_order_devolution);
            modelBuilder.Entity<WorkOrderDiscount>().HasKey(x => x.id_work_order_discount);
            modelBuilder.Entity<WorkOrderDoctors>().HasKey(x => x.id_work_order_doctor);
            modelBuilder.Entity<WorkOrderExam>().HasKey(x => x.id_work_order_exam);
            modelBuilder.Entity<WorkOrderExamAnalyte>().HasKey(x => x.id_work_order_exam_analyte);
            modelBuilder.Entity<WorkOrderExamAnalyteHistory>().HasKey(x => x.id_work_order_exam_analyte_history);
            modelBuilder.Entity<WorkOrderExamAntibiotic>().HasKey(x => x.id_work_order_exam_antibiotic);
            modelBuilder.Entity<WorkOrderExamImagenology>().HasKey(x => x.id_work_order_exam_imagenology);
            modelBuilder.Entity<WorkOrderExamLogs>().HasKey(x => x.id_work_order_exam_log);
            modelBuilder.Entity<WorkOrderExamResult>().HasKey(x => x.id_work_order_exam_result);
            modelBuilder.Entity<WorkOrderExamResultHistory>().HasKey(x => x.id_work_order_exam_result_history);
            modelBuilder.Entity<WorkOrderExamResultsImage>().HasKey(x => x.id_work_order_exam_result_image);
            modelBuilder.Entity<WorkOrderExamTube>().HasKey(x => x.id_work_order_exam_tube);
            modelBuilder.Entity<WorkOrderExamTubePositionLog>().HasKey(x => x.id_work_order_exam_tube_position_log);
            modelBuilder.Entity<WorkOrderLogs>().HasKey(x => x.id_wo_logs);
            modelBuilder.Entity<WorkOrderPayments>().HasKey(x => x.id_work_order_pay);
            modelBuilder.Entity<WorkOrderPriority>().HasKey(x => x.id_work_order_priority);
            modelBuilder.Entity<WorkOrderProfile>().HasKey(x => x.id_work_order_profile);
            modelBuilder.Entity<WorkOrderSticker>().HasKey(x => x.id_work_order_sticker);
            // A work-order exam is on a given sticker at most once.
            modelBuilder.Entity<WorkOrderStickerExam>().HasKey(x => new { x.id_work_order_sticker, x.id_work_order_exam });
            // One row per prototype configuration and template pair.
            modelBuilder.Entity<WorkOrderTemplateBaseConfiguration>().HasKey(x => new { x.id_based_configuration_work_order_prototype, x.id_work_order_template });

            // Soft-deleted roles, role views and user roles grant nothing: RolesService reads them back only through
            // IgnoreQueryFilters, AccessService counts the live ones.
            modelBuilder.Entity<Role>().HasQueryFilter(x => x.deleted_at == null);
            // Each filter is added to every LINQ query on its own type, including queries that
            // reach it through Include.
            modelBuilder.Entity<RoleView>().HasQueryFilter(x => x.deleted_at == null);
            // When Find has to query the database it goes through the filter too, so a
            // soft-deleted UserRole is found by key only if it is already tracked.
            modelBuilder.Entity<UserRole>().HasQueryFilter(x => x.deleted_at == null);

            // Tables the exam pieces read: mobile capture sections and order, alert texts by price.
            modelBuilder.Entity<AnalyteRangeAlertText>().HasKey(x => x.id_analyte_range_alert_text);
            // No type in this block has a DbSet property; Entity<T>() alone adds each one to the
            // model, so code reaches them through Set<T>().
            modelBuilder.Entity<AnalyteSection>().HasKey(x => x.id_analyte_section);
            modelBuilder.Entity<ExamSection>().HasKey(x => x.id_exam_section);
            modelBuilder.Entity<Finding>().HasKey(x => x.id_finding);
            modelBuilder.Entity<ProfileAnalyte>().HasKey(x => x.id_profile_analyte);
            modelBuilder.Entity<ProfileAnalyteAlertText>().HasKey(x => x.id_profile_analyte_alert_text);
            modelBuilder.Entity<TypePrecodedTextPositive>().HasKey(x => x.id_type_precoded_text_positive);
            modelBuilder.Entity<TypePrecodedTextPositiveAlertText>().HasKey(x => x.id_type_precoded_text_positive_alert_text);

            // This comes last because Ship reads each seeded type's primary key from the model
            // through FindPrimaryKey()!, which needs the HasKey calls above. It also sets each
            // seeded table's identity start to its largest shipped id plus one.
            ShipReferenceRows(modelBuilder);
        }
    }
}
