// The summary saved beside each project file: which transmitter the project is for,
// and the project's name. Json.NET fills it through the constructor, whose parameter names match the properties.
namespace MineTra.Transmitters
{
    public class ProjectMetadata
    {
        public ProjectMetadata(string manufactureId, string productId, string name)
        {
            ManufactureId = manufactureId;
            ProductId = productId;
            Name = name;
        }

        public string ManufactureId { get; set; }

        public string ProductId { get; set; }

        public string Name { get; set; }
    }
}
