/// <summary>
/// Allow the android class to resize a picture which is size is too big
/// </summary>
namespace PricelistMobile
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);

        byte[] ResizeImage(byte[] _aImageToResize, float _fWidth, float _fHeight);

        /// <summary>
        /// Same arguments as ResizeImage. The resized bytes arrive through the returned task.
        /// </summary>
        System.Threading.Tasks.Task<byte[]> ResizeImageAsync(byte[] _aImageToResize, float _fWidth, float _fHeight);

        void SetApplicationStandBy(bool _bEnableStandBy);
    }
}
