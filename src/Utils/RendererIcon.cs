/*
 * Plain holder pairing a model name and number with an icon.
 */
namespace MediaController.Utils
{
    public class RendererIcon
    {
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string Icon { get; set; }
        
    }
}
