/*
 * Shows a forgot-password screen configured from a model passed in, optionally asking a hint
 * question, and posts that model to the forgot-password API when Send is clicked. LoadPage fills
 * the labels and decides which controls are visible. The click handler copies the typed answer
 * into the same stored model, posts it, shows a toast with the result and may close the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileRo.Helpers;
using BrileRo.Models;
using Newtonsoft.Json;
using BrileRo.Utilities;
using mobile.Models;
using Plugin.Toasts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Iconize;

namespace BrileRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : HeaderPage
    {
        private ForgotPasswordModel _forgotPasswordModel;

        public ForgotPasswordPage(ForgotPasswordModel forgotPasswordModel)
        {
            InitializeComponent();
            LoadPage(forgotPasswordModel);
        }

        public void LoadPage(ForgotPasswordModel forgotPasswordModel)
        {
            HeaderLabel = Globalization.TXT_FORGOT_PASSWORD;
            _forgotPasswordModel = forgotPasswordModel;
            ForgotPasswordInstructionLabel.Text = forgotPasswordModel.DisplayText;
            // When a hint question is required but the model has none, both the question and the
            // Send button are hidden, so nothing can be submitted. For example,
            // RequireHintQuestion true with HaveHintQuestion false gives SendButton.IsVisible =
            // false.
            if (forgotPasswordModel.RequireHintQuestion && forgotPasswordModel.HaveHintQuestion)
            {
                HintQuestionLabel.Text = forgotPasswordModel.HintQuestion;
            }
            else
            {
                HintQuestionLabel.IsVisible = false;
                AnswerLayout.IsVisible = false;
                SendButton.IsVisible = !forgotPasswordModel.RequireHintQuestion;
            }

            SendButton.Clicked += SendButtonOnClicked;
        }

        private async void SendButtonOnClicked(object sender, EventArgs eventArgs)
        {
            IsBusy = true;

            // Disabling Send keeps repeated taps from posting again while the request is awaited.
            // Every path below turns it back on.
            SendButton.IsEnabled = false;
            if (_forgotPasswordModel.RequireHintQuestion)
            {
                // The answer is stored on the model so that it travels inside the serialized JSON.
                _forgotPasswordModel.HintAnswer = AnswerEntry.Text;
            }

            IsBusy = true;
            var response = await APIUtilities.PostForgotPasswordAsync(new[]
            {
                new KeyValuePair<string, string>("fpmStr", JsonConvert.SerializeObject(_forgotPasswordModel))
            });

            IsBusy = false;
            // On a network failure the page stays open and the handler returns before the result
            // toast.
            if (response.StatusCode == ApiStatusCode.NetworkFailure)
            {
                SendButton.IsEnabled = true;
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, "Network Error", response.StatusText, 5);
                return;
            }

            var type = response.StatusCode == ApiStatusCode.Success ? ToastNotificationType.Success : ToastNotificationType.Error;
            
            var title = Globalization.TXT_FORGOT_PASSWORD;
            
            IsBusy = false;
            SendButton.IsEnabled = true;

            await HelperUtilities.DisplayToast(type, title, response.StatusText, 2, this);

            // The page closes for these results, several of which are failures. Any other result
            // leaves it open so the user can try again.
            if (new[]
            {
                ChangePasswordResult.Success, ChangePasswordResult.EmailSendFailed,
                ChangePasswordResult.JicsUpdateFailed, ChangePasswordResult.ErpUpdateFailed,
                ChangePasswordResult.UserNameNotValid
            }.Contains(response.Data))
            {
                await App.Navigation.PopAsync();
            }
        }
    }
}
