/*
 * Doubly linked node holding one value, though the Queue here only ever sets next and leaves prior
 * null.
 */
namespace DeviceConnector.Applications
{
    /// <summary>
    /// 队列节点类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Node<T>
    {
        public T data;
        public Node<T> prior;
        public Node<T> next;
        public Node()
        {
            prior = null;
            next = null;
            data = default(T);
        }
    }
}
