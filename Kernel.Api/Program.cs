/*
 * Configures and starts the API host. It registers the Npgsql-backed DbContextKernel, Swagger
 * generation, an optional Redis connection and each domain service as scoped under its interface,
 * so the services resolved for one request share that request's context. After Build it creates
 * the database schema if none exists and serves the Swagger document. It then sends each remaining
 * request through IAccessService.HasAccess and ends it with 401 when access is denied. The legacy
 * timestamp switch is set first because Npgsql reads it before it first handles a timestamp.
 */
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Services;
using Microsoft.EntityFrameworkCore;
using StackExchange.Redis;

// The code writes DateTime.Now (Kind Local) into timestamp columns.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

// CreateBuilder loads appsettings.json, environment variables and the command-line args into
// builder.Configuration, which the connection-string lookups below read.
var builder = WebApplication.CreateBuilder(args);

// AddDbContext registers the context as scoped, one instance per request scope, built from the
// "Kernel" connection string.
builder.Services.AddDbContext<DbContextKernel>(options =>
    options.UseNpgsql(builder.Configuration.GetConnectionString("Kernel")));
// Registers the Swagger document generator; the API explorer it relies on is added further down,
// which only has to happen before Build.
builder.Services.AddSwaggerGen();
// Redis is optional: without a "RedisCache" connection string no IConnectionMultiplexer is
// registered, and a service that requires one cannot be resolved. Connect runs here at startup and
// by default throws when the server can't be reached, which stops the host.
if (!string.IsNullOrEmpty(builder.Configuration.GetConnectionString("RedisCache")))
    builder.Services.AddSingleton<IConnectionMultiplexer>(
        ConnectionMultiplexer.Connect(builder.Configuration.GetConnectionString("RedisCache")!));

// Every service under its interface, one group per part of the program.

// -- access and users
// AccessService reads the API description through ISwaggerProvider, whose generator needs the API explorer.
builder.Services.AddEndpointsApiExplorer();
// Scoped registrations give one instance per request; every service in this list resolved for the
// same request shares that request's DbContextKernel.
builder.Services.AddScoped<IAccessService, AccessService>();
builder.Services.AddScoped<IAuthenticationService, AuthenticationService>();
builder.Services.AddScoped<ILogService, LogService>();
builder.Services.AddScoped<IRolesService, RolesService>();
builder.Services.AddScoped<IUserService, UserService>();

// -- simple catalogs
builder.Services.AddScoped<IAreaService, AreaService>();
builder.Services.AddScoped<IDepartamentService, DepartamentService>();
builder.Services.AddScoped<IMaterialService, MaterialService>();
builder.Services.AddScoped<IPayMethodService, PayMethodService>();
builder.Services.AddScoped<IPreparationTypeTransportService, PreparationTypeTransportService>();
builder.Services.AddScoped<IPrinterPointService, PrinterPointService>();
builder.Services.AddScoped<IProcessService, ProcessService>();
builder.Services.AddScoped<IReturnReasonService, ReturnReasonService>();
builder.Services.AddScoped<IRoomService, RoomService>();
builder.Services.AddScoped<ISellerService, SellerService>();
builder.Services.AddScoped<ISpecialtyService, SpecialtyService>();
builder.Services.AddScoped<ISpecimenOriginService, SpecimenOriginService>();
builder.Services.AddScoped<ISpecimenProvenanceService, SpecimenProvenancesService>();
builder.Services.AddScoped<ISpecimenService, SpecimenService>();
builder.Services.AddScoped<ISubSectionService, SubSectionService>();
builder.Services.AddScoped<ITimeService, TimeService>();
builder.Services.AddScoped<ITransportService, TransportService>();
builder.Services.AddScoped<ITypePrecodedTextService, TypePrecodedTextService>();
builder.Services.AddScoped<ITypeTransportService, TypeTransportService>();
builder.Services.AddScoped<IUnitService, UnitService>();

// -- machines, racks, prices, read-only lists, CFDI catalogs
builder.Services.AddScoped<IMachineService, MachineService>();
builder.Services.AddScoped<IMachineModelService, MachineModelService>();
builder.Services.AddScoped<IRackService, RackService>();
builder.Services.AddScoped<IPriceService, PriceService>();
builder.Services.AddScoped<IUnitConversionService, UnitConversionService>();
builder.Services.AddScoped<IAgreementPaymentService, AgreementPaymentService>();
builder.Services.AddScoped<IExamProductionCostService, ExamProductionCostService>();
builder.Services.AddScoped<IProfitPercentageService, ProfitPercentageService>();
builder.Services.AddScoped<ISocialGenderService, SocialGenderService>();
builder.Services.AddScoped<IBloodTypeService, BloodTypeService>();
builder.Services.AddScoped<ICompanyTurnService, CompanyTurnService>();
builder.Services.AddScoped<IFinancingMethodsService, FinancingMethodsService>();
builder.Services.AddScoped<IUseCfdiService, UseCfdiService>();
builder.Services.AddScoped<IAdditionalService, AdditionalService>();
builder.Services.AddScoped<IWorkOrderPriorityService, WorkOrderPriorityService>();
builder.Services.AddScoped<ITypeRateService, TypeRateService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Cfdi.ICfdiCatalogsService, Kernel.Domain.Services.Cfdi.CfdiCatalogsService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Cfdi.ISettingsSeriesFoliosService, Kernel.Domain.Services.Cfdi.SettingsSeriesFoliosService>();

// -- patients, doctors, branches
builder.Services.AddScoped<IPatientService, PatientService>();
builder.Services.AddScoped<IDoctorService, DoctorService>();
builder.Services.AddScoped<IBranchService, BranchService>();

// -- exam catalog
builder.Services.AddScoped<IExamService, ExamService>();
builder.Services.AddScoped<IExamIndicationService, ExamIndicationService>();
builder.Services.AddScoped<IExamMethodService, ExamMethodService>();
builder.Services.AddScoped<IInfoAnalyteCharacteristicService, InfoAnalyteCharacteristicService>();
builder.Services.AddScoped<IAppCodeService, AppCodeService>();
builder.Services.AddScoped<IAppCodeMethodService, AppCodeMethodService>();
builder.Services.AddScoped<IExamPriceCostService, ExamPriceCostService>();
builder.Services.AddScoped<IExamBranchesMaquilaService, ExamBranchesMaquilaService>();
builder.Services.AddScoped<IExternalLaboratoriesService, ExternalLaboratoriesService>();
builder.Services.AddScoped<IExternalLaboratoryTestsService, ExternalLaboratoryTestsService>();
builder.Services.AddScoped<ILoincService, LoincService>();
builder.Services.AddScoped<ITabPriceExamService, TabPriceExamService>();

// -- analytes, precoded texts
builder.Services.AddScoped<IPrecodedTextService, PrecodedTextService>();

// -- profiles, quotes, samplings
builder.Services.AddScoped<IProfileService, ProfileService>();
builder.Services.AddScoped<IProfilePriceService, ProfilePricesService>();
builder.Services.AddScoped<IQuoterService, QuoterService>();
builder.Services.AddScoped<ISamplingService, SamplingService>();

// -- agreements, special discounts
builder.Services.AddScoped<IAgreementService, AgreementService>();
builder.Services.AddScoped<ICommercialLineService, CommercialLineService>();
builder.Services.AddScoped<ISpecialDiscountService, SpecialDiscountService>();

// -- work orders
builder.Services.AddScoped<IWorkOrderDayService, WorkOrderDayService>();
builder.Services.AddScoped<IWorkOrderService, WorkOrderService>();

// -- cash
builder.Services.AddScoped<ICashFlowService, CashFlowService>();

// -- tickets, stickers, results, e-mail
builder.Services.AddScoped<IEmailService, EmailService>();
builder.Services.AddScoped<IStickerService, StickerService>();
builder.Services.AddScoped<IPrintTicketService, PrintTicketService>();
builder.Services.AddScoped<IPrintResultService, PrintResultService>();

// -- result capture and validation
builder.Services.AddScoped<IProcessExamService, ProcessExamService>();

// -- tracking, legacy samples
builder.Services.AddScoped<ISassService, SassService>();
builder.Services.AddScoped<ITrackingService, TrackingService>();

// -- microbiology
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.IAntibiogramService, Kernel.Domain.Services.Micro.AntibiogramService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.IAntibioticService, Kernel.Domain.Services.Micro.AntibioticService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.IBacteriumService, Kernel.Domain.Services.Micro.BacteriumService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.ICatNomService, Kernel.Domain.Services.Micro.CatNomService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.ICultureService, Kernel.Domain.Services.Micro.CultureService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.IIdentificationTestService, Kernel.Domain.Services.Micro.IdentificationTestService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.IMorphologyService, Kernel.Domain.Services.Micro.MorphologyService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.IQuoterDeterminationsService, Kernel.Domain.Services.Micro.QuoterDeterminationsService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.ISampleMicService, Kernel.Domain.Services.Micro.SampleMicService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.ISiteAreasService, Kernel.Domain.Services.Micro.SitesAreasService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.ISitesService, Kernel.Domain.Services.Micro.SitesService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.IThermometerService, Kernel.Domain.Services.Micro.ThermometerService>();
builder.Services.AddScoped<Kernel.Domain.Interfaces.Micro.ITypeSamplesService, Kernel.Domain.Services.Micro.TypeSamplesService>();

// -- invoices
builder.Services.AddScoped<IInvoicesService, InvoiceService>();

// -- reports, partner API, lock test
builder.Services.AddScoped<IReportsService, ReportsService>();
builder.Services.AddScoped<IDalvetixMedicalService, DalvetixMedicalService>();
// Registered under its own type, so it is resolved as TestService rather than through an
// interface.
builder.Services.AddScoped<TestService>();

// Build freezes the registrations; nothing can be added to builder.Services after this.
var app = builder.Build();

// A scope is needed because the context is scoped; EnsureCreated builds the database and its
// tables from the model only when the database is missing, and leaves an existing one unchanged.
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<DbContextKernel>().Database.EnsureCreated();

// Added before the access check, so requests for the Swagger JSON are answered here and never
// reach HasAccess.
app.UseSwagger();
// Inline middleware that runs for each request reaching it, before any later component handles it.
app.Use(async (context, next) =>
{
    // Resolved from the request's scope, so the access check uses the same scoped services and
    // context as the rest of the request.
    var access = context.RequestServices.GetRequiredService<IAccessService>();
    // HasAccess receives the whole HttpContext, so it can see the path, method and headers of the
    // request.
    if (!await access.HasAccess(context))
    {
        // Returning without calling next ends the pipeline: the client gets a 401 with an empty
        // body and no later middleware runs.
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    // Only requests that passed HasAccess continue down the pipeline.
    await next();
});

// Run starts listening and blocks until the host shuts down.
app.Run();

public partial class Program { }
