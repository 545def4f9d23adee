/*
 * Plain data holder for a numbered, named item with a check flag and optional validity strings.
 */
namespace Kernel.Domain.Services;

public class ListCommon
{
    public int item { get; set; }
    public string name { get; set; }
    public bool check { get; set; }
    /// <summary>
    /// Both validity bounds stay null unless set.
    /// </summary>
    public string valid_to { get; set; } = null;
    public string valid_from { get; set; } = null;
}
