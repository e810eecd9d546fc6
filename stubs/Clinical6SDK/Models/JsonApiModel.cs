/*
 * Stand-in for the client SDK: a model that is a JSON:API resource (it has a type).
 */
namespace Clinical6SDK.Models
{
    public interface IJsonApiModel
    {
        string Type { get; }
    }
}
