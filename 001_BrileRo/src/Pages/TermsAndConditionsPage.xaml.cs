using System;
using System.IO;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BrileRo.Helpers;

namespace BrileRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : HeaderPage
    {
        public TermsAndConditionsPage()
        {
            InitializeComponent();

            HeaderLabel = Globalization.TXT_TERMS_CONDITIONS;

            // Starting empty means any failure below leaves a blank label instead of an exception.
            // A missing resource gives a null stream, so the StreamReader throws and the error is
            // posted.
            string termsText = "";

            try
            {
                var assembly = typeof(CopyrightPage).GetTypeInfo().Assembly;

                var stream = assembly.GetManifestResourceStream("BrileRo.Files.TermsAndConditions.txt");

                using (var reader = new System.IO.StreamReader(stream))
                {
                    termsText = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Utilities.APIUtilities.PostError(ex);
            }

            TermsAndConditionsLabel.Text = termsText;
        }
    }
}
