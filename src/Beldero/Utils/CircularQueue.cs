using System.Collections;
using System.Collections.Generic;
using System;

namespace Beldero.Utils
{
    #region Circular Queue
	// Circular buffer
	// Provided that buffer size is fixed,
	// enqueue is constant time so no need to reallocate
    // while doing that
    // Circular buffer 
    public class CircularQueue<T> : IEnumerable<T>
    {
        // Buffer where the data is stored
        T[] _buffer; 
        int _head; // index where the head of queue is
        int _tail; // index where the tail of queue is

        // keep track of total number of elements in the queue
        int _length; 
        int _bufferSize;
        private object _lock = new object();

		public CircularQueue(int bufferSize)
        {
            _buffer = new T[bufferSize];
            _bufferSize = bufferSize;
            _head = bufferSize - 1;
        }

        public bool IsEmpty
        {
            get { return _length == 0; }
        }

        public bool IsFull
        {
            get { return _length == _bufferSize; }
        }

		public void Enqueue(T toAdd)
        {
            lock (_lock)
            {
                _head = (_head + 1) % _bufferSize; 
                _buffer[_head] = toAdd;
                
                //If the buffer is full, adding new elements will cause
                //the tail to be dropped
                if (_length == _bufferSize)
                {
                    _tail = (_tail + 1) % _bufferSize;
                }
                else
                {
                    // increase the length if not full
                    _length++;
                }
            }                

        }

        // Grab the next data from the queue
		public T Dequeue()
        {
            lock (_lock)
            {
                if (_length == 0)
                {
                    throw new InvalidOperationException("Queue exhausted");
                }
                else
                {
                    T result = _buffer[_tail];
                    _tail = (_tail + 1) % _bufferSize;
                    _length--;
                    return result;
                }
            }
        }

        //
        // Make this a enumerable object
        //
		public IEnumerator<T> GetEnumerator()
        {
                T[] snapshot;
                lock (_lock)
                {
                    snapshot = new T[_length];
                    for (int i = 0; i < _length; i++)
                    {
                        snapshot[i] = _buffer[(_tail + i) % _bufferSize];
                    }
                }
                foreach (T item in snapshot)
                {
					yield return item;
                }
        }

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
    }
    #endregion
}
