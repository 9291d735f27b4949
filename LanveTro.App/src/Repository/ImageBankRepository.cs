/*
 * Builds cached image sources for article numbers through an image service that is supplied later
 * via Initialize, on one lazily created shared instance. Initialize must run before GetImage,
 * because GetImage calls through _service.
 */
using System;
using LanveTro.App.Model;
using LanveTro.App.Security;
using LanveTro.App.Services;
using Xamarin.Forms;

namespace LanveTro.App.Repository
{
    internal class ImageBankRepository
    {
        private IImageService _service;

        private static ImageBankRepository _instance;

        internal void Initialize(IImageService imageService)
        {
            _service = imageService;
        }

        public static ImageBankRepository Instance => _instance ?? (_instance = new ImageBankRepository());

        private ImageBankRepository()
        {
        }

        public ImageSource GetImage(string articleNumber, ImageSize size = ImageSize.small)
        {
            return new UriImageSource
            {
                Uri = _service.Get(articleNumber, size),
                CachingEnabled = true,
                CacheValidity = (size == ImageSize.small) ? new TimeSpan(2, 0, 0, 0) : new TimeSpan(0, 0, 5, 0)
            };
        }
    }
}
