/*
 * Keeps an in-memory list of IgnoreProfile objects and looks them up by Guid for update and
 * delete. Create seeds one default profile. Add appends without checking for a duplicate Guid, and
 * because lookups take the first match, Update and Delete never reach a later duplicate.
 */
namespace SelreTia.Common.Models;

public class IgnoreProfileManager
{
    public List<IgnoreProfile> IgnoreProfileList { get; set; } = new List<IgnoreProfile>();

    public static IgnoreProfileManager Create()
    {
        IgnoreProfileManager manager = new IgnoreProfileManager();
        
        manager.Add(new IgnoreProfile("Profil 01"));

        return manager;
    }
    
    public void Add(IgnoreProfile profile)
    {
        IgnoreProfileList.Add(profile);
    }
    
    public bool Update(IgnoreProfile updatedProfile)
    {
        var existingProfile = GetIgnoreProfileByGuid(updatedProfile.Guid);
        if (existingProfile == null)
        {
            return false;
        }

        // Only Description is copied; Update leaves the existing profile's IgnoreSections list
        // untouched.
        existingProfile.Description = updatedProfile.Description;
        
        return true;
    }
    
    public bool Delete(Guid id)
    {
        var profileToDelete = GetIgnoreProfileByGuid(id);
        if (profileToDelete == null)
        {
            return false;
        }

        IgnoreProfileList.Remove(profileToDelete);
        return true;
    }
    
    public IgnoreProfile GetIgnoreProfileByGuid(Guid id)
    {
        // Returns null when no profile has the given Guid, which Update and Delete turn into a
        // false result.
        return IgnoreProfileList.FirstOrDefault(p => p.Guid == id);
    }
}
