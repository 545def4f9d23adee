/*
 * Holds the dependencies that work order operations use (database context, related domain
 * services, configuration, hosting environment and PDF/Excel helpers) and builds random letter
 * codes. The constructor stores the injected collaborators in readonly fields shared by the
 * class's methods. GenerarCodigo builds its code by drawing letters one at a time.
 */
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Kernel.Domain.Utilities;
using Kernel.Entities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;

namespace Kernel.Domain.Services
{
    public partial class WorkOrderService : IWorkOrderService
    {
        private readonly DbContextKernel _context;
        private readonly IWorkOrderDayService _workOrderDayService;
        private readonly IStickerService _stickerService;
        private readonly IConfiguration _config;
        private readonly IExamService _examService;
        private readonly IProfileService _profileService;
        private readonly ITabPriceExamService _tabPriceExamService;
        private readonly IPrintTicketService _printTicketService;
        private readonly IInvoicesService _invoiceService;
        /// <summary>
        /// May be null, because the constructor defaults the environment parameter to null, so code
        /// that uses it must allow for that.
        /// </summary>
        private readonly IWebHostEnvironment _env;
        /// <summary>
        /// Created with the service instance itself rather than injected, so each service instance
        /// gets its own helper.
        /// </summary>
        private readonly ICreatePdfUtility _createPdfUtility = new ICreatePdfUtility();
        private readonly ICreateExcelUtility _createExcelUtility = new ICreateExcelUtility();

        public WorkOrderService(DbContextKernel context, IWorkOrderDayService workOrderDayService,
            IStickerService stickerService, IConfiguration config, IInvoicesService invoicesService,
            IExamService examService, IProfileService profileService,
            ITabPriceExamService tabPriceExamService, IPrintTicketService printTicketService,
            IUserService userService,
            IWebHostEnvironment env = null)
        {
            _context = context;
            _workOrderDayService = workOrderDayService;
            _stickerService = stickerService;
            _config = config;
            _invoiceService = invoicesService;
            _examService = examService;
            _profileService = profileService;
            _tabPriceExamService = tabPriceExamService;
            _printTicketService = printTicketService;
            _userService = userService;
            _env = env;
        }

        /// <summary>
        /// Returns a string of exactly nlongitud letters from A to Z; a zero or negative length
        /// gives an empty string. For example, nlongitud 4 could yield "QKDA".
        /// </summary>
        private string GenerarCodigo(int nlongitud)
        {
            Random rndn = new Random();
            string letras = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            int length = letras.Length;
            char letra;
            string codigo = string.Empty;

            for (int i = 0; i < nlongitud; i++)
            {
                // Next(length) returns a value from 0 to 25, so the index always falls inside the
                // alphabet.
                letra = letras[rndn.Next(length)];
                codigo += letra.ToString();
            }
            return codigo.ToUpper();
        }
    }
}
