/*
 * Contract for code that initializes a given DesignTimeProperty.
 */
namespace Torverex.Content.Model
{
    public interface IPropertyInitializer
    {
        void Initialize(DesignTimeProperty property);
    }
}
