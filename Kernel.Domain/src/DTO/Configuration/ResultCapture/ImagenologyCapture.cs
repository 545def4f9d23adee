/*
 * Imaging capture state for an exam: whether it is required and captured, the capture itself, the
 * users who captured it, and the validating user.
 */
using System.Collections.Generic;

namespace Kernel.Domain.DTO.Configuration.ResultCapture
{
    public class ImagenologyCapture
    {
        public bool required { get; set; }
        public bool isCaptured { get; set; }
        public ExamImagenologyCapture capture { get; set; }
        public List<UserCaptureImagenology> usersCapture { get; set; }
        public bool isValidate { get; set; }
        public UserCaptureImagenology userValidate { get; set; }
    }
}
