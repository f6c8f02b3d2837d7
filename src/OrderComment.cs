/*
 * Pairs a comment's title with its text, storing both as given.
 */
namespace ValleRio
{
    public class OrderComment
    {
        public string Title;
        public string Text;

        public OrderComment(string title, string text)
        {
            Title = title;
            Text = text;
        }
    }
}
