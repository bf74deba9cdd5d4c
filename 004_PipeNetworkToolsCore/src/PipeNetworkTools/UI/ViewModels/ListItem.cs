/*
 * Holds one list row: text, description, image path, image size and a selected flag. Each setter
 * goes through ObservableObject.Set, which raises PropertyChanged only when the value really
 * changes.
 */
namespace PipeNetworkTools.UI.ViewModels
{
    /// <summary>One row of a list dialog: its text, a description and an image path.</summary>
    public class ListItem : ObservableObject
    {
        private string text = "";
        private string description = "";
        private string imageSource = "";
        /// <summary>
        /// The image size starts at 16 by 16 until a caller sets it. VmEntitySelector rows set it
        /// to 20.
        /// </summary>
        private double imageHeight = 16;
        private double imageWidth = 16;
        private bool isSelected;

        public ListItem()
        {
        }

        /// <summary>
        /// Null arguments become empty strings, so rows built here start with no null text.
        /// </summary>
        public ListItem(string text, string description, string imageSource)
        {
            Text = text ?? "";
            Description = description ?? "";
            ImageSource = imageSource ?? "";
        }

        public string Text { get => text; set => Set(ref text, value); }

        public string Description { get => description; set => Set(ref description, value); }

        public string ImageSource { get => imageSource; set => Set(ref imageSource, value); }

        public double ImageHeight { get => imageHeight; set => Set(ref imageHeight, value); }

        public double ImageWidth { get => imageWidth; set => Set(ref imageWidth, value); }

        public bool IsSelected { get => isSelected; set => Set(ref isSelected, value); }

        /// <summary>
        /// Returns Text, which a list shows for an item that has no template.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
