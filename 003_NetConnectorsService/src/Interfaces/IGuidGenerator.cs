/*
 * Contract for generating a GUID returned as a string.
 */
namespace NetConnectors.Interfaces
{
    public interface IGuidGenerator
    {
        string GenerateGuidAsString();
    }
}
