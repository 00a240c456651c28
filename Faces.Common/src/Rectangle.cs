/*
 * Integer position and size of a face box; Face.GetHashCode builds its key from all four values.
 */
namespace Faces.Common
{
    public class Rectangle
    {
        public Rectangle()
        {
        }

        public Rectangle(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
