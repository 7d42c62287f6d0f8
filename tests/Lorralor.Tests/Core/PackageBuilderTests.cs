using System;
using System.IO;
using System.IO.Packaging;
using Lorralor.Core.Services.Packaging;
using Xunit;

namespace Lorralor.Tests.Core
{
    public class PackageBuilderTests
    {
        static void Write(PackagePart part, string text)
        {
            using (var writer = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write)))
                writer.Write(text);
        }

        static string Read(PackagePart part)
        {
            using (var reader = new StreamReader(part.GetStream(FileMode.Open, FileAccess.Read)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void CopyPartDeepCopiesThePartAndWhatItRelatesTo()
        {
            var source = new MemoryStream();
            using (var package = Package.Open(source, FileMode.Create, FileAccess.ReadWrite))
            {
                var slide = package.CreatePart(new Uri("/ppt/slides/slide1.xml", UriKind.Relative), "application/xml");
                var image = package.CreatePart(new Uri("/ppt/media/image1.png", UriKind.Relative), "image/png");
                Write(slide, "<slide/>");
                Write(image, "png bytes");
                slide.CreateRelationship(new Uri("../media/image1.png", UriKind.Relative), TargetMode.Internal, "http://example.org/image", "rId1");

                var result = new MemoryStream();
                using (var builder = new PackageBuilder())
                {
                    builder.CopyPartDeep(slide, slide.Uri, false);
                    builder.WriteTo(result);
                }

                result.Position = 0;
                using (var copy = Package.Open(result, FileMode.Open, FileAccess.Read))
                {
                    var copiedSlide = copy.GetPart(new Uri("/ppt/slides/slide1.xml", UriKind.Relative));
                    Assert.Equal("<slide/>", Read(copiedSlide));
                    Assert.Equal("png bytes", Read(copy.GetPart(new Uri("/ppt/media/image1.png", UriKind.Relative))));
                    Assert.Equal("../media/image1.png", copiedSlide.GetRelationship("rId1").TargetUri.OriginalString);
                }
            }
        }
    }
}
