using System.ComponentModel;

namespace Kernel.Domain.Utilities
{
    /// <summary>
    /// Clase para el manejo de paginación
    /// </summary>
    public class IPaginationUtility
    {
        /// <summary>
        /// Habilitar paginación
        /// </summary>
        [DefaultValue(true)]
        public bool EnablePagination { get; set; }
        /// <summary>
        /// Número de página 
        /// </summary>
        [DefaultValue(1)]
        public int Page { get; set; }
        /// <summary>
        /// Tamaño de la página
        /// </summary>
        [DefaultValue(10)]
        public int Size { get; set; }
        /// <summary>
        /// Tamaño de la página (otro nombre de Size)
        /// </summary>
        public int PageSize { get => Size; set => Size = value; }

        /// <summary>
        /// Constructor
        /// </summary>
        public IPaginationUtility()
        {
            Page = 1;
            Size = 10;
        }

        /// <summary>
        /// Realiza operaciones suma en tamaño y tomar las páginas
        /// </summary>
        /// <returns></returns>
        public int Skip()
        {
            // Zero-based offset: page 3 with size 10 skips 20 records. A Page below 1 yields a
            // negative offset.
            return (Page - 1) * Size;
        }
        /// <summary>
        /// Realiza operación de tamaño de la página
        /// </summary>
        /// <returns></returns>
        public int Take()
        {
            return Size;
        }
        /// <summary>
        /// Realiza la operación de página anterior
        /// </summary>
        /// <returns></returns>
        public int? PrevPage()
        {
            // There is no previous page for page 1 or any lower page number.
            if (Page <= 1)
                return null;
            else
                return Page - 1;
        } 
        /// <summary>
        /// Realiza la operación de página siguiente
        /// </summary>
        /// <param name="RecordsCount"></param>
        /// <returns></returns>
        public int? NextPage(int RecordsCount)
        {
            // A next page exists only while records remain past this page. For example, page 2,
            // size 10 and 25 records gives 20 < 25, so 3.
            if (Page * Size < RecordsCount)
                return Page + 1;
            else
                return null;
        }
        /// <summary>
        /// Obtiene el total de página
        /// </summary>
        /// <param name="RecordsCount"></param>
        /// <returns></returns>
        public int TotalPage(int RecordsCount)
        {
            // Avoids division by zero when Size is 0 or negative.
            if (Size <= 0)
            {
                return 0;
            }
            return (RecordsCount + Size - 1) / Size;
        }
        /// <summary>
        /// Número del primer registro de la página (base 1)
        /// </summary>
        /// <returns></returns>
        public int SetRecord()
        {
            return Skip() + 1;
        }
        /// <summary>
        /// Número del último registro de la página, sin pasar del total
        /// </summary>
        /// <param name="total"></param>
        /// <returns></returns>
        public int RecordNumberFrom(int total)
        {
            return Math.Min(Page * Size, total);
        }
    }
}
