using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Plugin.Toasts;
using Xamarin.Forms;

using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Utilities;
using BrileRo.Views;
using mobile.Models;

namespace BrileRo.ViewModels
{
  public class FeedbackViewModel : BaseViewModel
  {
    //From Slider widget
    public double RatingSliderValue { get; set; }
    
    private string _starsImageSource = "starsNone";
    public string StarsImageSource
    {
      get { return _starsImageSource; }
      set {
        _starsImageSource = value;
        OnPropertyChanged("StarsImageSource");
      }
    }
    
    private string _ratingSliderText = "0 Stars";
    public string RatingSliderText
    {
      get { return _ratingSliderText; }
      set {
        _ratingSliderText = value;
        OnPropertyChanged("RatingSliderText");
      }
    }

    //From Editor widget - plain text entry area
    public string CommentsText { get; set; }

    //UI controls
    public string Instructions { get; } = string.Format(Globalization.TXT_FEEDBACK_STRING, AppInfo.OrganizationName);      //Overall instructions text at top of page

    /// <summary>
    /// Cleared while a save is in flight so the comment cannot be posted twice.
    /// </summary>
    private bool _saveButtonEnabled = true;
    public bool SaveButtonEnabled						//local copy of button state gibing access to caller
    {
      get { return _saveButtonEnabled; }
      set {
        _saveButtonEnabled = value;
        OnPropertyChanged("SaveButtonEnabled");
      }
    }

    private bool _pageIsBusy;
    public bool PageIsBusy									//hides user-facing controls while in-process with server
    {
      get { return _pageIsBusy; }
      set {
        _pageIsBusy = value;
        OnPropertyChanged("PageIsBusy");
      }
    }

    public Command<double> SliderChanged
    {
      get { return new Command<double>(OnSliderChanged); }
    }

    /// <summary>
    /// Rounds to the nearest whole star, so 2.6 shows "3 Stars" and the three-star image; values
    /// outside 0 to 5 change the text but keep the previous image.
    /// </summary>
    private void OnSliderChanged(double newValue)
    {
      //sliders are continuous, and thier max is determined by Maximum parameter
      //for this app we want to mark the slider in increments, specific to how many stars 
      //aka our Maximum parameter is set.  Thus 'snap' to nearest value and round up ahead of time

      double roundedValue = Math.Round(newValue);
      RatingSliderText = roundedValue + " Stars";
      switch (roundedValue)
      {
        case 1: { StarsImageSource = "starsOne"; break; }
        case 2: { StarsImageSource = "starsTwo"; break; }
        case 3: { StarsImageSource = "starsThree"; break; }
        case 4: { StarsImageSource = "starsFour"; break; }
        case 5: { StarsImageSource = "starsFive"; break; }
        case 0: { StarsImageSource = "starsNone"; break; }
      }
    }

    //For button event
    public Command SaveTapped
    {
      get { return new Command(OnSaveTapped); }
    }
    
    //handler for the SaveTapped command
    private async void OnSaveTapped()
    {
      PageIsBusy = true;
      SaveButtonEnabled = false;

      KeyValuePair<string, string>[] kvpairs = new KeyValuePair<string, string>[]
      {
        new KeyValuePair<string, string>("AppName", AppInfo.DisplayName),										//These are written to dbase
				new KeyValuePair<string, string>("SiteName", DeviceData.SiteName),
        new KeyValuePair<string, string>("AppVersion", AppInfo.AppVersion),
        new KeyValuePair<string, string>("CreateDate", DateTime.Now.ToString()),
        new KeyValuePair<string, string>("UserName", UserInfo.CurrentUserName),
        new KeyValuePair<string, string>("Rank", Math.Round(RatingSliderValue).ToString()),
				new KeyValuePair<string, string>("Comments", CommentsText)
      };

      // POST data as Content to controller, and  get back OK or error text if there's a problem
      var response = await HttpUtilities.PostContentAsync<string>(AppInfo.APP_BASE + "ApiFeedback/PostData", kvpairs);

      // On network failure the page leaves its busy state and the save button is enabled again,
      // so the user can try again.
      if (response.StatusCode == ApiStatusCode.NetworkFailure)
      {
        PageIsBusy = false;
        SaveButtonEnabled = true;
        await HelperUtilities.DisplayToast(ToastNotificationType.Error,
          "Network Error",
          response.StatusText,
          5);
        return;
      }

      // A null or empty reply is treated as a failed save.
      string result = string.IsNullOrEmpty(response.Data) ? string.Empty : response.Data;

      PageIsBusy = false;

      // Only the exact text "OK" from the server counts as success; success closes the view
      // through CloseView.
      if (result == "OK")
      {
        await HelperUtilities.DisplayToast(ToastNotificationType.Success,
          Globalization.TXT_THANK_YOU,
          Globalization.TXT_FEEDBACK_THANK_YOU,
          2);
        CloseView?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        await HelperUtilities.DisplayToast(ToastNotificationType.Error,
          Globalization.TXT_ERROR_SAVING,
          Globalization.TXT_FEEDBACK_ERROR_SAVING,
          2);
        // Re-enabled only after a failed save so the user can try again.
        SaveButtonEnabled = true;
      }
    }

    public event EventHandler CloseView;
  }
}
