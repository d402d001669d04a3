/*
 * Models the outcome of an SDK call by its runtime type: a nested Success holding a T payload, or
 * a Fail holding an Error. Factory methods build either kind, from values or from JSON. IsSuccess,
 * Data and Error tell the two apart with type tests, since no flag is stored.
 */
using System;
using _Core;
using UnityEngine;

namespace Combo
{
    public class Result<T> where T : Serializable
    {
        internal static Success CreateSuccess(T value)
        {
            return new Success(value);
        }

        /// <summary>
        /// Parses json into T. If a SerializationException occurs, it logs the source text and
        /// target type and returns null instead of a Result, so callers must check for null.
        /// </summary>
        internal static Result<T> CreateSuccessFromJson(string json)
        {
            try
            {
                T data = Serializable.FromJson<T>(json);
                return new Success(data);
            }
            catch (SerializationException e)
            {
                Debug.LogError($"ComboSDKResult.CreateSuccessFromJson failed: \n\t<SRC> {json}\n\t<TARGET> ${typeof(T).Name}\n\t<CAUSE> ${e.Message} {e.StackTrace}");
                return null;
            }
        }

        internal static Fail CreateFail(string error, string message, string detailMessage)
        {
            return new Fail(new Error(error, message, detailMessage));
        }

        internal static Fail CreateFailFromJson(string json)
        {
            return new Fail(Error.CreateFromJson(json));
        }

        public bool IsSuccess => this is Success;

        /// <summary>
        /// On a Fail, this throws the stored Error, which therefore must be an Exception. Read it
        /// only after IsSuccess is true. For an instance that is neither subclass, it returns null.
        /// </summary>
        public T Data
        {
            get
            {
                if (this is Success success)
                {
                    return success.Value;
                }

                if (this is Fail fail)
                {
                    throw fail.Error;
                }
                return null;
            }
        }

        /// <summary>
        /// Null on a Success, so a null Error does not by itself prove that data is present.
        /// </summary>
        public Error Error
        {
            get
            {
                if (this is Fail fail)
                {
                    return fail.Error;
                }
                return null;
            }
        }

        internal class Success : Result<T>
        {
            public T Value { get; private set; }

            public Success(T value)
            {
                Value = value;
            }
        }

        internal class Fail : Result<T>
        {
            public Error Error { get; private set; }

            public Fail(Error error)
            {
                this.Error = error;
            }
        }
    }
}
