/*
 * Checks how FpColor values map to System.Drawing colors, including the exception for an
 * out-of-range value, and the exact text VideoURLContainer.ToString gives with and without a URL
 * list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ralnoren.Common.DataStructures;
using Xunit;

namespace Ralnoren.Tests
{
    public class DataStructuresTests
    {
        [Fact]
        public void FpColorMapsToADrawingColorAndRejectsAnInvalidValue()
        {
            Assert.Equal(Color.Empty, FpColor.Transparent.ToSystemDrawingColor());
            Assert.Equal(Color.Yellow, FpColor.Yellow.ToSystemDrawingColor());

            // Casting 9 gives a value the mapping must reject, and the message ends with the raw
            // number.
            var error = Assert.Throws<Exception>(() => ((FpColor)9).ToSystemDrawingColor());
            Assert.Equal("Invalid value finger print color 9", error.Message);
        }

        [Fact]
        public void VideoURLContainerTextListsItsUrlsOrNull()
        {
            // A null list is written as the word null, not as an empty list.
            Assert.Equal("{urlId: 4 (MediaUrlId), VideoUrls are: null}", new VideoURLContainer(4, null).ToString());
            Assert.Equal("{urlId: 4 (MediaUrlId), VideoUrls are: {URLId=1,URL=a},{URLId=2,URL=b}}",
                new VideoURLContainer(4, new List<URLObject> { new URLObject(1, "a"), new URLObject(2, "b") }).ToString());
        }
    }
}
