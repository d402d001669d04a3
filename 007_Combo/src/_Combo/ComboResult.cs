/*
 * Wraps a success-or-failure Result whose failure type is InternalError. The plain form carries no
 * data, and the generic form carries a T. Instances are built only through the static factories.
 */
using _Core;

namespace _Combo
{
    public class ComboResult
    {
        /// <summary>
        /// Success carries a null payload, since the untyped form has no data.
        /// </summary>
        public static ComboResult CreateSuccess()
        {
            return new ComboResult
            {
                result = Result<object, InternalError>.CreateSuccess(null)
            };
        }

        public static ComboResult CreateFail(InternalError value)
        {
            return new ComboResult
            {
                result = Result<object, InternalError>.CreateFail(value)
            };
        }

        private Result<object, InternalError> result;

        public InternalError Error => result.Error;
        public bool IsSuccess => result.IsSuccess;
    }

    /// <summary>
    /// Typed counterpart whose Data exposes the success value. Error is the failure value.
    /// </summary>
    public class ComboResult<T>
    {
        public static ComboResult<T> CreateSuccess(T value)
        {
            return new ComboResult<T>
            {
                result = Result<T, InternalError>.CreateSuccess(value)
            };
        }

        public static ComboResult<T> CreateFail(InternalError value)
        {
            return new ComboResult<T>
            {
                result = Result<T, InternalError>.CreateFail(value)
            };
        }

        private Result<T, InternalError> result;

        public T Data => result.Data;
        public InternalError Error => result.Error;
        public bool IsSuccess => result.IsSuccess;
    }
}
