/*
 * Maps an article number and a size to an image URI, small by default.
 */
using System;

namespace LanveTro.App.Services
{
    public enum ImageSize
    {
        small,
        big
    }

    public interface IImageService
    {
        Uri Get(string articleNumber, ImageSize size = ImageSize.small);
    }
}
