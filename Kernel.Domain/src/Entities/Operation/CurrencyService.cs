using System.Globalization;
using Kernel.Domain.Exceptions;
using Microsoft.Extensions.Configuration;

namespace Kernel.Entities.Operation
{
    /// <summary>
    /// Converts amounts between currencies with the rates of the host's settings: "Currency:USD_MXN" is how many MXN
    /// one USD buys. "XXX" (no currency) marks an amount already in the national currency.
    /// </summary>
    public class CurrencyService
    {
        // The host's appsettings.json (and environment), read from its content folder as the host reads it.
        private readonly Lazy<IConfiguration> _config = new(() => new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .Build());

        /// <summary>
        /// The converted amount, rounded to cents, as plain invariant text (e.g. "1750.00").
        /// </summary>
        public Task<string> ConvertCurrency(decimal amount, string from, string to)
        {
            decimal result;
            if (from == to || from == "XXX")
                result = amount;
            else if (decimal.TryParse(_config.Value[$"Currency:{from}_{to}"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate))
                result = amount * rate;
            else if (decimal.TryParse(_config.Value[$"Currency:{to}_{from}"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal inverse) && inverse != 0)
                result = amount / inverse;
            else
                throw new KernelNotFoundException($"No hay tipo de cambio de {from} a {to}");

            return Task.FromResult(Math.Round(result, 2).ToString("0.00", CultureInfo.InvariantCulture));
        }
    }
}
