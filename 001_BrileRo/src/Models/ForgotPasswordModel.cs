namespace BrileRo.Models
{
    /// <summary>
    /// Fetched for UserName and posted back whole, with HintAnswer filled in when
    /// RequireHintQuestion is set.
    /// </summary>
    public class ForgotPasswordModel
    {
        public string UserName { get; set; }
        public string DisplayText { get; set; }
        public bool RequireHintQuestion { get; set; }
        public bool HaveHintQuestion { get; set; }
        public string HintQuestion { get; set; }
        public string HintAnswer { get; set; }
    }
}
