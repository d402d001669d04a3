/*
 * Represents an outcome as one of two private subclasses, so the object's runtime type is its
 * state. IsSuccess, Data and Error all work by type checks. Callers build values through
 * CreateSuccess and CreateFail.
 */
using System;

namespace _Core
{
    /// <summary>
    /// Either Success or Fail; check IsSuccess before reading Data, since Data throws the Error on
    /// failure.
    /// </summary>
    public class Result<T, E> where E : Exception
    {
        public static Result<T, E> CreateSuccess(T value)
        {
            return new Success(value);
        }

        public static Result<T, E> CreateFail(E error)
        {
            return new Fail(error);
        }

        public bool IsSuccess => this is Success;

        public T Data
        {
            get
            {
                if (this is Fail fail)
                {
                    // Throws the stored exception object itself, so its stack trace is reset to
                    // this throw.
                    throw fail.Error;
                }
                return ((Success)this).Value;
            }
        }

        /// <summary>
        /// Null on success.
        /// </summary>
        public E Error => (this as Fail)?.Error;

        private class Success : Result<T, E>
        {
            public T Value { get; private set; }

            public Success(T value)
            {
                Value = value;
            }
        }

        private class Fail : Result<T, E>
        {
            public E Error { get; private set; }

            public Fail(E error)
            {
                this.Error = error;
            }
        }
    }
}
