/*
 * A pay method id paired with an amount kept as a double, not a decimal.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace Kernel.Domain.DTO.Configuration.Micro.SampleMic
{
    public class ListPayMethods
    {
        public int id_pay_method { get; set; }
        public double amount { get; set; }
        
    }
}
