using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrileRo.Models
{
    /// <summary>
    /// The notifications found by a summary check; only their number is used.
    /// </summary>
    public class NotificationSummary
    {
        public IList<NotificationDetailItem> Items { get; set; }
    }

    /// <summary>
    /// A filtered notification list with what the filter menu offers: the date range, authors and
    /// types of the user's notifications. PrivateMessageCount counts those shown only after
    /// sign-in.
    /// </summary>
    public class NotificationDetails
    {
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
        public IList<string> Authors { get; set; }
        public IList<NotificationType> Types { get; set; }
        public ObservableCollection<NotificationDetailItem> Items { get; set; }
        public int PrivateMessageCount { get; set; }
    }

    public class NotificationType
    {
        public Guid NotifyTypeId { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// One notification. Changing IsSeen or IsFavorite marks the item Upddated, so the change is
    /// sent back to the portal.
    /// </summary>
    public class NotificationDetailItem : INotifyPropertyChanged
    {
        private bool _isSeen;
        private bool _isFavorite;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid ItemId { get; set; }
        public string Title { get; set; }
        public string TitleText { get; set; }
        public string Body { get; set; }
        public string Author { get; set; }
        public NotificationType NotifyType { get; set; }
        public DateTime NotificationDate { get; set; }
        public string ModifiedDate { get; set; }

        public bool IsSeen
        {
            get { return _isSeen; }
            set
            {
                _isSeen = value;
                Upddated = true;
                OnPropertyChanged();
            }
        }

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                _isFavorite = value;
                Upddated = true;
                OnPropertyChanged();
            }
        }

        public DateTime? SeenDate { get; set; }
        public bool Upddated { get; set; }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Starts as the "New" view (unseen items and favourites) with no date, author or type
    /// restriction: the full date range, an empty Author and an empty NotifyTypeId.
    /// </summary>
    public class NotificationDetailFilter
    {
        public DateTime MinDate { get; set; } = DateTime.MinValue;
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;
        public string Author { get; set; } = string.Empty;
        public string NotifyTypeId { get; set; } = string.Empty;
        public NotificationStatusFlag NotificationFlag { get; set; } = NotificationStatusFlag.NotSeenAndFavorite;
    }

    public class NotificationDetailUpdate
    {
        public Guid ItemId { get; set; }
        public bool IsFavorite { get; set; }
        public DateTime? SeenDate { get; set; }
        public bool IsSeen { get; set; }
    }

    public class NotificationDetailUpdateList
    {
        public IList<NotificationDetailUpdate> List { get; set; }
    }
}
