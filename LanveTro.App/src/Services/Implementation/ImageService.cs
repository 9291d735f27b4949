using LanveTro.App.Helpers;
using LanveTro.App.Security;
using System;
using System.Net.Http;

namespace LanveTro.App.Services.Implementation
{
    class ImageService : BaseService, IImageService
	{

		public ImageService(HttpClient client, ICredentialStore cs, IConfig config) : base(client, cs, config, "Image")
		{
		}

		/// <summary>
		/// Only small maps to "klein"; any other size, including unknown enum values, asks for
		/// "groot".
		/// </summary>
		public Uri Get(string articleNumber, ImageSize size = ImageSize.small)
		{
			// Only a URI is built here and no request is sent. An article number is inserted
			// without encoding.
			return GetUri($"{articleNumber}?size={(size == ImageSize.small ? "klein" : "groot")}");
		}
	}
}
