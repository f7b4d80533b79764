namespace AlvoLio.Helper
{
    /// <summary>
    /// Camera Helper
    /// </summary>
    public class CameraHelper
    {
        public static void TakePhoto()
        {
        }
    }
}
