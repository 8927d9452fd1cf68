/*
 * First-in first-out queue built from a chain of Node<T> objects, with head and rear pointers and
 * a counted length. EnQueue appends at rear and DeQueue removes from head. DeQueue returns
 * default(T) when the queue is empty, so a stored default value can only be told apart from an
 * empty queue by checking Length.
 */
using System;
using System.Collections.Generic;
using DeviceConnector.Applications;

namespace DeviceConnector.Applications
{
    /// <summary>
    /// 队列类数据结构
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Queue<T> : object, IDisposable
    {
        /// <summary>
        /// DeQueue reads at head and EnQueue writes at rear, and both are null whenever the queue
        /// is empty.
        /// </summary>
        private Node<T> head;
        private Node<T> rear;
        private int length;

        /// <summary>
        /// 队列长度
        /// </summary>
        public int Length
        {
            get
            {
                return length;
            }
        }

        public Queue()
        {
            this.head = this.rear = null;
            this.length = 0;
        }

        public void EnQueue(T data)
        {
            // An empty queue has a null rear, so the first node becomes both head and rear.
            if (rear == null)
            {
                this.rear = new Node<T>();
                this.head = this.rear;
                this.rear.data = data;
                this.length++;
            }
            else
            {
                this.rear.next = new Node<T>();
                this.rear.next.data = data;
                this.length++;
                this.rear = this.rear.next;
            }
        }

        public T DeQueue()
        {
            if (this.length > 0)
            {
                T nodeData = this.head.data;
                this.head = head.next;
                this.length--;
                // Removing the last node has already set head to null, and clearing rear as well
                // sends the next EnQueue down the empty-queue path.
                if (this.length == 0)
                {
                    this.rear = null;
                }
                return nodeData;
            }
            else
            {
                this.rear = this.head = null;
                return default(T);
            }
        }

        public void Dispose()
        {
        }
    }
}
