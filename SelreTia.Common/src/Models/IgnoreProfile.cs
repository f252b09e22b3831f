/*
 * Named profile, identified by a Guid, that holds a list of rectangular sections.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace SelreTia.Common.Models;

public class IgnoreProfile
{
    public Guid Guid { get; set; }
    public string Description { get; set; }
    public List<RectangleDimension> IgnoreSections { get; set; } = new List<RectangleDimension>();

    /// <summary>
    /// Leaves Guid at Guid.Empty and Description null until they are set.
    /// </summary>
    public IgnoreProfile()
    {
    }

    public IgnoreProfile(string description, Guid? id = null)
    {
        Description = description;
        // A null id produces a fresh Guid; a supplied id is kept as it is.
        Guid = id == null ? Guid.NewGuid(): id.Value;
    }
}
