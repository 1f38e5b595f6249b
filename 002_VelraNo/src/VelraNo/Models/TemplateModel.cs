/*
 * Plain data record for a named template text in a category, with no change notification.
 */
namespace VelraNo.Models
{
    public class TemplateModel
    {
        public long Id { get; set; }

        public string Category { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Template { get; set; } = string.Empty;
    }
}
