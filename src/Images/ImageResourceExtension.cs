/*
 * XAML markup extension that turns its Source string into an ImageSource loaded from an embedded
 * resource.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace PelraNor.Images
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null Source yields null rather than an image source.
            if (Source == null)
            {
                return null;
            }

            // The type argument selects the assembly searched for the resource name.
            var imageSource = ImageSource.FromResource(Source, typeof(ImageResourceExtension));

            return imageSource;
        }
    }
}
