/*
 * Manages printer points in the EF Core context: listing, creating, updating and deleting rows,
 * with each password stored only as a salted HMAC-SHA512 hash. Create and Update reject a username
 * that matches another row case-insensitively by throwing a conflict exception. Both build a fresh
 * hash and salt through CreatePasswordHash before saving. Update and Delete first load the row by
 * id and throw a not-found exception when it is absent. Each change is written by a single
 * SaveChangesAsync call.
 */
using Kernel.Data;
using Kernel.Domain.DTO.Configuration.PrinterPoints;
using Kernel.Domain.Exceptions;
using Kernel.Domain.Interfaces;
using Kernel.Entities.Configuration;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class PrinterPointService : IPrinterPointService
    {
        private readonly DbContextKernel _context;

        public PrinterPointService(DbContextKernel context)
        {
            _context = context;
        }

        public async Task<List<PrinterPointViewModel>> List()
        {
            // The projection returns only the id, name and username, so the hash and salt never
            // leave the service through this list.
            return await _context.PrinterPoints
                .Select(x => new PrinterPointViewModel
                {
                    id_printer_point = x.id_printer_point,
                    name = x.name,
                    username = x.username
                })
                .ToListAsync();
        }

        public async Task<PrinterPointViewModel> Create(CreateViewModel model)
        {    
            // Both sides are lowercased, so "Caja1" conflicts with an existing "caja1". The stored
            // username still keeps the casing the caller sent.
            var username = model.username.ToLower();
            if (await _context.PrinterPoints.AnyAsync(x => x.username.ToLower() == username))
                throw new KernelConflictException("Ya existe un punto de impresión para el usuario que deseas guardar.");

            try
            {
                CreatePasswordHash(model.password, out byte[] passwordHash, out byte[] passwordSalt);
                var newPrinterPoint = new PrinterPoint
                {
                    name = model.name,
                    username = model.username,
                    password_hash = passwordHash,
                    password_salt = passwordSalt
                };

                _context.PrinterPoints.Add(newPrinterPoint);

                await _context.SaveChangesAsync();

                // Only the id is filled in. The database generates it during SaveChangesAsync, and
                // EF Core writes it back onto the new entity.
                return new PrinterPointViewModel
                {
                    id_printer_point = newPrinterPoint.id_printer_point,
                };
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task Update(UpdateViewModel model)
        {
            var printerPoint = await _context.PrinterPoints.FirstOrDefaultAsync(x => x.id_printer_point == model.id_printer_point);

            if (printerPoint == null)
                throw new KernelNotFoundException("No se ha seleccionado ningún punto de impresión.");

            // Update always replaces the password, so the model must carry one. A null password
            // makes Encoding.GetBytes throw before any check runs.
            CreatePasswordHash(model.password, out byte[] passwordHash, out byte[] passwordSalt);

            // The new login is compared, case-insensitively as in Create, with the other points only.
            if (await _context.PrinterPoints.AnyAsync(x => x.id_printer_point != printerPoint.id_printer_point && x.username.ToLower() == model.username.ToLower()))
                throw new KernelConflictException("Ya existe un punto de impresión para el usuario que deseas guardar.");

            printerPoint.name = model.name;
            printerPoint.username = model.username;
            printerPoint.password_hash = passwordHash;
            printerPoint.password_salt = passwordSalt;
            await _context.SaveChangesAsync();
        }

        public async Task Delete(int id_printer_point)
        {
            var printerPoint = await _context.PrinterPoints.FirstOrDefaultAsync(x => x.id_printer_point == id_printer_point);

            if (printerPoint == null)
                throw new KernelNotFoundException();

            _context.PrinterPoints.Remove(printerPoint);

            await _context.SaveChangesAsync();

        }

        private void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            // The parameterless constructor creates a random key, and that key serves as the salt.
            // To verify a password later, build an HMACSHA512 from the stored salt, hash the
            // password and compare the result with the stored hash.
            using (var hmac = new HMACSHA512())
            {
                passwordSalt = hmac.Key;
                passwordHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }
    }
}
