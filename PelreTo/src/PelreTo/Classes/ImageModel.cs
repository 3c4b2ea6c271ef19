/*
 * Holds one image id, set on construction and writable afterwards.
 */
namespace PelreTo.Classes
{
    public class ImageModel
    {
        public int ImageId { get; set; }

        public ImageModel(int imageId)
        {
            ImageId = imageId;
        }
    }
}
