namespace java.util
{
    /// <summary>
    /// As in Java, a Stack is a Vector whose top is its last element.
    /// </summary>
    public class Stack : Vector
    {
        public object push(object o)
        {
            Add(o);
            return o;
        }
    }
}
