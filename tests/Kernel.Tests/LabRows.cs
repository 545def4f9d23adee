using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Kernel.Tests;

/// <summary>
/// Saves a row for a test with the least the schema asks of it: every required text not given is
/// filled with the column's name, and every required reference not given points at a row of that
/// table already there, else at a new row made the same way.
/// </summary>
public static class LabRows
{
    public static T Row<T>(this DbContextKernel db, T row) where T : class
    {
        Make(db, db.Model.FindEntityType(typeof(T))!, row, 0);
        return row;
    }

    private static object Make(DbContextKernel db, IEntityType type, object? row, int depth)
    {
        row ??= Activator.CreateInstance(type.ClrType)!;
        foreach (var p in type.GetProperties().Where(p => !p.IsNullable && p.ClrType == typeof(string) && p.PropertyInfo != null))
            if (p.PropertyInfo!.GetValue(row) == null)
                p.PropertyInfo.SetValue(row, p.Name);
        foreach (var fk in type.GetForeignKeys().Where(f => f.Properties.Count == 1 && depth < 6))
        {
            var prop = fk.Properties[0].PropertyInfo!;
            var given = fk.DependentToPrincipal?.PropertyInfo?.GetValue(row);
            if (given != null && db.Entry(given).State == EntityState.Detached)
                Make(db, fk.PrincipalEntityType, given, depth + 1);
            if (!fk.IsRequired || given != null || prop.GetValue(row) is not (null or 0) || fk.PrincipalEntityType == type)
                continue;
            var principal = ((IQueryable<object>)typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!
                .MakeGenericMethod(fk.PrincipalEntityType.ClrType).Invoke(db, null)!).FirstOrDefault()
                ?? Make(db, fk.PrincipalEntityType, null, depth + 1);
            prop.SetValue(row, fk.PrincipalKey.Properties[0].PropertyInfo!.GetValue(principal));
        }
        db.Add(row);
        db.SaveChanges();
        return row;
    }
}
