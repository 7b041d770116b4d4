// Sustituto de Xam.Plugin.Media (la cámara y la galería de fotos de un dispositivo).
// TakePhotoAsync y PickPhotoAsync devuelven el fichero de imagen que nombra el ajuste
// MIVARIA_FOTO; sin él, null, como cuando el usuario cancela.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        private class MediaImplementation : IMedia
        {
            /// <summary>
            /// Both options arguments are ignored, so the file comes back unscaled and with its
            /// metadata, unlike the plugin, which scales a Custom photo to CustomPhotoSize percent.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Foto());

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Foto());

            private static MediaFile Foto()
            {
                string sFichero = Environment.GetEnvironmentVariable("MIVARIA_FOTO");
                return string.IsNullOrEmpty(sFichero) ? null : new MediaFile(sFichero);
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum PhotoSize
    {
        Large,
        Custom
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveMetaData { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}
