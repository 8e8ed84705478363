/*
 * Unit tests that call the model and utility code directly, with no portal or looper: menu icon
 * filling, calendar time strings, colour parsing and phone-number letters. Each test builds its
 * inputs in place and asserts on the returned values.
 */
using System;
using System.Collections.Generic;
using BrileRo.Models;
using BrileRo.Utilities;
using Xamarin.Forms;
using Xunit;

namespace BrileRo.Tests
{
    /// <summary>The rules the menus, calendar and tiles rest on.</summary>
    public class RulesTests
    {
        [Fact]
        public void UpdateIconFillsMissingImagesOnlyWhenSomeItemHasOne()
        {
            var withImage = new MobileMenu { Title = "A", ImageURL = "~/a.png" };
            var without = new MobileMenu { Title = "B" };
            // Only the first item has an image, so the second item is expected to get
            // Default48Image.
            var model = new MenuViewModel { MenuList = new List<MobileMenu> { withImage, without }, Default48Image = "~/d48.png" };

            var list = MenuUtilities.UpdateIcon(model);

            Assert.Equal("~/a.png", list[0].ImageURL);
            Assert.Equal("~/d48.png", list[1].ImageURL);

            // With no item carrying an image, the default is expected to stay unused and ImageURL
            // to remain null.
            var textOnly = new MenuViewModel { MenuList = new List<MobileMenu> { new MobileMenu { Title = "C" } }, Default48Image = "~/d48.png" };
            Assert.Null(MenuUtilities.UpdateIcon(textOnly)[0].ImageURL);
        }

        [Fact]
        public void CalendarTimeStringsFollowTheEventsDays()
        {
            // Nine in the morning keeps the start and the one-hour end inside today. The times are
            // stored as UTC, and the strings are expected in local short-time format.
            var today = DateTime.Today.AddHours(9);
            var sameDay = new CalendarEvent { StartTime = today.ToUniversalTime(), EndTime = today.AddHours(1).ToUniversalTime() };
            Assert.Equal(today.ToString("t"), sameDay.StartTimeString);
            Assert.Equal(today.AddHours(1).ToString("t"), sameDay.EndTimeString);

            // Starting two days ago and ending two days ahead spans today, so the start reads
            // ongoing and the end is blank.
            var ongoing = new CalendarEvent { StartTime = today.AddDays(-2).ToUniversalTime(), EndTime = today.AddDays(2).ToUniversalTime() };
            Assert.Equal("ongoing", ongoing.StartTimeString);
            Assert.Equal("", ongoing.EndTimeString);

            var endsToday = new CalendarEvent { StartTime = today.AddDays(-2).ToUniversalTime(), EndTime = today.ToUniversalTime() };
            Assert.Equal("until", endsToday.StartTimeString);

            var continuing = new CalendarEvent { StartTime = today.ToUniversalTime(), EndTime = today.AddDays(1).ToUniversalTime() };
            Assert.Equal("continuing", continuing.EndTimeString);

            Assert.Equal("", new CalendarEvent().StartTimeString);
        }

        /// <summary>
        /// For rgba, an alpha of 0.5 is expected as 128/255, about 0.502, which a three-decimal
        /// comparison tells apart from 0.500.
        /// </summary>
        [Theory]
        [InlineData("#FF0000", 1, 0, 0, 1)]
        [InlineData("rgb(0,255,0)", 0, 1, 0, 1)]
        [InlineData("rgba(0,0,255,0.5)", 0, 0, 1, 128 / 255.0)]
        [InlineData("Red", 1, 0, 0, 1)]
        public void GetColorReadsHexRgbAndNamedForms(string text, double r, double g, double b, double a)
        {
            var color = HelperUtilities.GetColor(text, Color.White);
            Assert.Equal(r, color.R, 3);
            Assert.Equal(g, color.G, 3);
            Assert.Equal(b, color.B, 3);
            Assert.Equal(a, color.A, 3);
        }

        [Fact]
        public void GetColorFallsBackToTheDefault()
        {
            // Transparent is expected to give Color.Transparent, not the default. Empty text, an
            // rgb with two parts and a non-numeric part all fall back to the default.
            Assert.Equal(Color.Transparent, HelperUtilities.GetColor("transparent", Color.White));
            Assert.Equal(Color.Pink, HelperUtilities.GetColor("", Color.Pink));
            Assert.Equal(Color.Pink, HelperUtilities.GetColor("rgb(1,2)", Color.Pink));
            Assert.Equal(Color.Pink, HelperUtilities.GetColor("rgb(x,2,3)", Color.Pink));
        }

        [Fact]
        public void GetNumericTurnsLettersIntoKeypadDigits()
        {
            Assert.Equal("1-800-3569377", HelperUtilities.GetNumeric("1-800-FLOWERS"));
            Assert.Equal("555-0100", HelperUtilities.GetNumeric("555-0100"));
        }
    }
}
