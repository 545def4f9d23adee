/*
 * Carries one imagenology result: its text, a document name, an is_interfaced flag, and a list of
 * image strings that is null until assigned.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.PrintResultCaptures
{
    public class ExamImagenology
    {
        public bool is_interfaced { get; set; }
        public string result_imagenology { get; set; }
        public string name_document { get; set; }
        public List<string> list_images_imagenology { get; set; }
    }
}
