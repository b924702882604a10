namespace Crawler
{
    /// <summary>Indicates that an item in the app.config has a "role" indicating what it's
    /// used for, and a "type" indicating its type (which could be an alias for a .NET type
    /// or the type explicitly)</summary>
    public interface IRoleBasedAttribute
    {
        /// <summary>
        /// Role names what the configured item is used for.
        /// </summary>
        string Role { get; set; }
    }

    /// <summary>Specifies an attribute with a type value, but does not dictate the
    /// kind of type value element (Type, AliasType, whatever)</summary>
    public interface IBindingAttribute : IRoleBasedAttribute
    {
        /// <summary>
        /// The resolved type, whether it was written as an alias or in full.
        /// </summary>
        System.Type Type { get; set; }
    }
}
