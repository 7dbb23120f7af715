using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace MideLix.Revit.Extentions.Common.Forms
{
    // Lets the user choose one of the pictures of a resource manager (those named in order), the selected key preselected.
    public class FormShowImages : Form
    {
        public ListView ListViewImages;

        private readonly ResourceManager _resourceManager;

        public FormShowImages(ResourceManager resourceManager, Size imageSize, string selectedKey, bool showText, List<string> order)
        {
            _resourceManager = resourceManager;
            StartPosition = FormStartPosition.CenterParent;
            // An ImageList takes no side over 256 pixels, so sizes are capped; for example,
            // 300×120 becomes 256×120.
            ImageList imageList = new ImageList { ImageSize = new Size(System.Math.Min(imageSize.Width, 256), System.Math.Min(imageSize.Height, 256)) };
            ListViewImages = new ListView { Dock = DockStyle.Fill, LargeImageList = imageList, MultiSelect = false, HideSelection = false };
            foreach (string key in order)
            {
                // Each key of the order must name an image of the manager, because the cast fails
                // on any other object.
                imageList.Images.Add(key, (Image)resourceManager.GetObject(key));
                ListViewImages.Items.Add(new ListViewItem(showText ? key : "") { ImageKey = key, Selected = key == selectedKey });
            }

            // A double click accepts the clicked item, as OK does.
            ListViewImages.DoubleClick += (sender, e) => DialogResult = DialogResult.OK;
            this.AddOkCancelButtons(ListViewImages);
        }

        public Image GetImage()
        {
            // Null when nothing is selected. The image is read again from the resource manager,
            // not taken from the list.
            return ListViewImages.SelectedItems.Count == 0 ? null : (Image)_resourceManager.GetObject(ListViewImages.SelectedItems[0].ImageKey);
        }
    }
}
