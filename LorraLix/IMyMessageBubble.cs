/*
 * Declares one method for showing a bubble window; all parameters after the first message default
 * to empty strings.
 */
namespace LorraLix
{
    public interface IMyMessageBubble
    {
        void ShowBubbleWndow(string title, string message1, string message2 = "", string linkText = "", string linkUrl = "", string acadCommand = "");
    }
}
