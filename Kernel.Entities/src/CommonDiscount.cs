/*
 * Defines a discount by name and code, with a validity window, an optional weekday list and
 * percentage, and who created and authorized it. Child rows narrow what it covers: one condition,
 * plus lists of tests, commercial lines, branches, excluded exams and sections.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Kernel.Entities.Security;

namespace Kernel.Entities.Configuration;

public class CommonDiscount : ICreate, IUpdate, ISoftDelete
{
    public int id_common_discount { get; set; }
    public int id_user_created { get; set; }
    /// <summary>
    /// id_user_authorized and authorized_at are both nullable, so a discount can exist before
    /// anyone authorizes it.
    /// </summary>
    public int? id_user_authorized { get; set; }
    public string name { get; set; } = null!;
    public string code { get; set; } = null!;
    public DateTime valid_from { get; set; }
    public DateTime valid_to { get; set; }
    public string? days_of_week { get; set; }
    public float? percentage { get; set; }
    public DateTime? authorized_at { get; set; }
    public bool auto_redeem { get; set; }
    
    public DateTime created_at { get; set; }
    public DateTime updated_at { get; set; }
    public DateTime? deleted_at { get; set; }

    public virtual CommonDiscountCondition? DiscountCondition { get; set; }
    public virtual List<CommonDiscountTest>? DiscountTest { get; set; }
    public virtual List<CommonDiscountCommercialLine>? CommercialLines { get; set;} 
    public virtual List<CommonDiscountBranch>? Branches { get; set; }
    public virtual List<CommonDiscountExamExclude>? ExamExcludes { get; set;}
    public virtual List<CommonDiscountSection>? Sections { get; set;} 
    /// <summary>
    /// Both navigations target User, so each ForeignKey attribute ties one navigation to its own id
    /// and keeps the two apart.
    /// </summary>
    [ForeignKey("id_user_created")]
    public User? userCreated { get; set; }
    [ForeignKey("id_user_authorized")]
    public User? userAuthorized { get; set; }

}
