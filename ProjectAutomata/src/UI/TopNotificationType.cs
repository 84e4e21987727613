namespace UI
{
    /// <summary>
    /// How a top notification is tinted; CustomColor uses the color stored with the notification.
    /// </summary>
    public enum TopNotificationType
    {
        Neutral,
        Good,
        Bad,
        CustomColor
    }
}
