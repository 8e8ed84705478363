using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using BrileRo.Helpers;
using BrileRo.Utilities;

namespace BrileRo.Pages
{
    /// <summary>
    /// CopyrightPage is derived from HeaderPage. It is used to show the bundled copyright information.
    /// </summary>
    public partial class CopyrightPage : HeaderPage
    {
        /// <summary>
        /// Constructs the CopyrightPage header page by calling the base (HeaderPage)
        /// constructor, setting the label in the header to reflect the page, and
        /// adding all the desired content for the page.
        /// </summary>
        public CopyrightPage()
        {
            InitializeComponent();

            HeaderLabel = Globalization.TXT_COPYRIGHT;
            string copyrightInfo = "";
            var assembly = typeof(CopyrightPage).GetTypeInfo().Assembly;
            try
            {
                // The resource name has to match the assembly's default namespace plus the folder
                // path of the embedded file. If the stream is missing or unreadable, the error is
                // posted and the label is left with an empty string rather than the page failing
                // to open.
                using (var reader = new StreamReader(assembly.GetManifestResourceStream("BrileRo.Files.CopyrightInfo.txt")))
                {
                    copyrightInfo = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                APIUtilities.PostError(ex);
            }

            CopyrightLabel.Text = copyrightInfo;
        }
    }
}
