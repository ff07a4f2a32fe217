namespace Flow.Common
{
    /// <summary>
    /// Tokens that decide where a user lands after sign-in: a micro user stays on the dashboard,
    /// and only editors (the INFADM right the schedule pages check) get a schedule page.
    /// </summary>
    public static class SecurityRules
    {
        public const SecurityToken MICROUSERTOKEN = SecurityToken.UniqueUser;
        public const SecurityToken EDITORSTOKEN = SecurityToken.ContentAdministrator;
    }
}
