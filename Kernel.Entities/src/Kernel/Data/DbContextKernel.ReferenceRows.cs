using Kernel.Entities.Configuration;
using Kernel.Entities.Configuration.CfdiCatalogs;
using Microsoft.EntityFrameworkCore;

namespace Kernel.Data
{
    public partial class DbContextKernel
    {
        /// <summary>
        /// The reference rows the services name by fixed id or code and no service creates, shipped with the schema
        /// (EnsureCreated inserts them once). Each table's own ids start past the shipped ones.
        /// </summary>
        private static void ShipReferenceRows(ModelBuilder modelBuilder)
        {
            // Exam and order statuses, named as ExamService's order log names them (14: EstatusExam, 20: EnumStatusExams).
            Ship(modelBuilder, new[] { (1, "Pendiente"), (2, "Recibida"), (3, "En Proceso"), (4, "Validadas"), (5, "En Captura"), (6, "Liberadas"),
                (9, "Por Entregar"), (10, "Autorizadas"), (14, "Sin muestra"), (17, "En repeticion"), (20, "Cancelado") }
                .Select(s => new Status { id_estatus = s.Item1, name = s.Item2, nombre = s.Item2 }).ToArray());
            // Orders made at the counter (1) and from a quote without a patient (3, "Empresas" as ProcessExamService reads it).
            Ship(modelBuilder, new IncomeType { id_income_type = 1, name = "Particular" }, new IncomeType { id_income_type = 3, name = "Empresas" });
            Ship(modelBuilder, new Gender { id_gender = 1, name = "Femenino" }, new Gender { id_gender = 2, name = "Masculino" });
            // Analyte types in FileHelper.TiposAnalito's numbering, under its names.
            Ship(modelBuilder, new TypeAnalyte { id_type_analyte = 1, name = "Precodificado" }, new TypeAnalyte { id_type_analyte = 2, name = "Numerico" },
                new TypeAnalyte { id_type_analyte = 3, name = "Calculado" }, new TypeAnalyte { id_type_analyte = 4, name = "Cualitativo" },
                new TypeAnalyte { id_type_analyte = 5, name = "Microbiologia", is_micro = true }, new TypeAnalyte { id_type_analyte = 6, name = "Texto" },
                new TypeAnalyte { id_type_analyte = 7, name = "Complejo" });
            // Cash (ConfigApp:cash_id_pay_method, CashFlowService) and credit (WorkOrderService reads it by id 10 and by name).
            Ship(modelBuilder, new PayMethod { id_pay_method = 1, abbreviation = "01", name = "EFECTIVO", visibility_work_order = true, visibility_invoice = true },
                new PayMethod { id_pay_method = 10, abbreviation = "99", name = "CREDITO", visibility_work_order = true });
            // The kinds of agreement movements, as SeedData charts them.
            Ship(modelBuilder, new[] { "Examen", "Perfil", "Descuento", "Devolución", "Abono", "Crédito" }
                .Select((name, i) => new TypeAgreementTransaction { id_type_agreement_transaction = i + 1, name = name }).ToArray());

            // A first commercial line with its rate (ExamService.Create prices by the line's rate), the third-party rate 2
            // of the exam import, a section, a method, the states and a first branch's municipality.
            Ship(modelBuilder, new CommercialLine { id_commercial_line = 1, short_name = "LAB", long_name = "Laboratorio clínico", rfc = "XAXX010101000", theme_color = "#000000" });
            Ship(modelBuilder, new Rate { id_rate = 1, name = "General", default_rate = true, id_commercial_line = 1 }, new Rate { id_rate = 2, name = "Terceros" });
            Ship(modelBuilder, new Section { id_section = 1, name = "Química clínica", abbreviation = "QC", status_section = true, enable_reception = true });
            Ship(modelBuilder, new Method { id_method = 1, name = "Manual", code = "MAN" });
            Ship(modelBuilder, new[] { "Aguascalientes", "Baja California", "Baja California Sur", "Campeche", "Coahuila", "Colima", "Chiapas",
                "Chihuahua", "Ciudad de México", "Durango", "Guanajuato", "Guerrero", "Hidalgo", "Jalisco", "México", "Michoacán", "Morelos", "Nayarit",
                "Nuevo León", "Oaxaca", "Puebla", "Querétaro", "Quintana Roo", "San Luis Potosí", "Sinaloa", "Sonora", "Tabasco", "Tamaulipas",
                "Tlaxcala", "Veracruz", "Yucatán", "Zacatecas" }.Select((name, i) => new State { id_state = i + 1, name = name }).ToArray());
            Ship(modelBuilder, new Municipality { id_municipality = 1, id_state = 26, name = "Hermosillo" });

            // CFDI catalogs: the coin, the document types of the series ("I", "P", "E"), the product class and unit of
            // InvoiceService.GetDetailOrdersForGlobal, and a tax regime and CFDI use for each kind of person.
            Ship(modelBuilder, new Coins { id_coin = 1, code = "MXN", name = "Peso mexicano", decimals = 2 });
            Ship(modelBuilder, new TypeDocument { id_type_document = 1, code = "I", name = "Ingreso" }, new TypeDocument { id_type_document = 2, code = "P", name = "Pago" },
                new TypeDocument { id_type_document = 3, code = "E", name = "Egreso" });
            Ship(modelBuilder, new Groups { id_group = 1, id_division = 1, name = "Servicios de laboratorio" });
            Ship(modelBuilder, new ClasesProductServices { id_class_product_service = 1, id_group = 1, code = "85121800", name = "Laboratorios médicos" });
            Ship(modelBuilder, new TypeUnits { id_type_unit = 1 });
            Ship(modelBuilder, new CfdiUnits { id_unit = 1, id_type_unit = 1, code = "E48", name = "Unidad de servicio" });
            Ship(modelBuilder, new TaxRegime { id_tax_regime = 1, code = "601", name = "General de Ley Personas Morales", moral_person = true },
                new TaxRegime { id_tax_regime = 2, code = "616", name = "Sin obligaciones fiscales", physical_person = true });
            Ship(modelBuilder, new UseCfdi { id_use_cfdi = 1, code = "G03", description = "Gastos en general", natural_person = true, moral_person = true },
                new UseCfdi { id_use_cfdi = 2, code = "S01", description = "Sin efectos fiscales", natural_person = true, moral_person = true });
        }

        private static void Ship<T>(ModelBuilder modelBuilder, params T[] rows) where T : class
        {
            var entity = modelBuilder.Entity<T>();
            entity.HasData(rows);
            var key = entity.Metadata.FindPrimaryKey()!.Properties[0];
            entity.Property(key.Name).HasIdentityOptions(startValue: rows.Max(r => (int)key.PropertyInfo!.GetValue(r)!) + 1);
        }
    }
}
