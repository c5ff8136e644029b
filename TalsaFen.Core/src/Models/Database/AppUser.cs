/*
 * A row of the local SQLite User table, keyed by Id. It holds authorization state, login type,
 * token and permission list.
 */
using SQLite;

namespace TalsaFen.Core.Models.Database;

[Table("User")]
public class AppUser
{
    [PrimaryKey]
    public string Id { get; set; }
    public bool IsAuthorized { get; set; }
    public bool IsCurrentUser { get; set; }
    public string LastAuth { get; set; }
    public string LoginType { get; set; }
    public string UserToken { get; set; }
    public string PermissionList { get; set; }

    /// <summary>
    /// The same stored value as PermissionList.
    /// </summary>
    [Ignore]
    public string PermissionLists
    {
        // With [Ignore], this alias gets no column; reads and writes go straight to
        // PermissionList's column.
        get => PermissionList;
        set => PermissionList = value;
    }
}
