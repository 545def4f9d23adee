/*
 * One payment entry for a CFDI: the paid document's UUID, payment date, payment form and currency,
 * plus an optional exchange rate, operation number, series, installment number and balances.
 */
using System;

namespace Kernel.Domain.DTO.Configuration.Cfdi
{
    public class ListPayments
    {
        public string uuid { get; set; }
        public DateTime fecha_pago { get; set; }
        public string forma_pago_p { get; set; }
        public string moneda_p { get; set; }
        public double? tipo_cambio { get; set; }
        public string? numero_operacion { get; set; }
        public string? serie { get; set; }
        public string folio { get; set; }
        public int? num_parcialidad { get; set; }
        /// <summary>
        /// All three balances are nullable doubles, so any of them can be absent.
        /// </summary>
        public double? saldo_anterior { get; set; }
        public double? saldo_pagado { get; set; }
        public double? saldo_insoluto { get; set; }
        public string moneda_r { get; set; }
        public string metodo_pago_r { get; set; }
    }
}
