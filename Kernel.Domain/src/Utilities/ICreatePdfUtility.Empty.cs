namespace Kernel.Domain.Utilities
{
  public partial class ICreatePdfUtility
  {
  }
}
