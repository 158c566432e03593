/*
 * Turns ticker media into image sources and category enums into display names. Media is resolved
 * to a URI through Resolver, and null media or an unresolved URI gives a null source. Logos are
 * cached for 15 days and also kept in memory; other images are cached for one day. Category names
 * come from the "Categories" translation dictionary, which is loaded on first use and kept in a
 * static field.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using telvelio.shared;
using telvelio.shared.RPC;
using telvelio.system;

namespace telvelio
{
	class TickerOptions
	{
        static Dictionary<string,string> categoryNames = null;

		public static ExtendedImage GetImage(RPCMedia media, RPCMediaOptions options)
		{
			var img = new ExtendedImage();
			img.Source = GetImageSource(media, options);
			return img;
		}

		public static ExtendedImage GetLogo(RPCMedia media)
        {
			var img = new ExtendedImage();
            img.Source = GetLogoSource(media);
            return img;
        }

		public static ImageSource GetLogoSource(RPCMedia media)
		{
			if (media == null)
			{
				return null;
			}
			
			var uri = Resolver.Resolve(media, RPCMediaOptions.NONE);
			if (uri == null)
			{
				return null;
			}

            return new ExtendedUriImageSource
            {
                Uri = uri,
				LifeTime = TimeSpan.FromDays(15),
				CacheInMemory = true
            };
		}

		public static ImageSource GetImageSource(RPCMedia media, RPCMediaOptions options)
		{
			if (media == null)
			{
				return null;
			}

			if (App.SkipPreviewImages)
			{
				// Clears only the SMALLPREVIEW bit and leaves any other requested options as they are.
				options &= ~RPCMediaOptions.SMALLPREVIEW;   // remove preview flag
			}

			var uri = Resolver.Resolve(media, options);
			if (uri == null)
			{
				return null;
			}

            return new ExtendedUriImageSource
            {
                Uri = uri,
                LifeTime = TimeSpan.FromDays(1)
            };
		}

		public static string GetCategory(RPCTickerCategory category)
		{
            if (categoryNames == null)
			{
                categoryNames = Tr.GetDict("Categories");
			}

			// A category whose enum string is blank or not in the dictionary yields null; the
			// ticker views turn that into an empty string.
			string c = EnumHelper.EnumToString(category);
			if (!String.IsNullOrWhiteSpace(c))
			{
                if (categoryNames.TryGetValue(c, out string dictionaryValue))
                {
                    return dictionaryValue;
                }
			}
			return null;
		}
	}
}
