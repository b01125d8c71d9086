/*
 * Holds the outcome fields that every backend reply shares: a success flag, error text, the raw
 * result string and the parsed result.
 */
using Backend.UserApi.Model.Enums;

namespace Backend.UserApi.Responses
{
    public abstract class BaseResponse
    {
        protected BaseResponse()
        {
            // Every response starts out successful. Only SetError clears IsSuccess, and nothing
            // here sets it back.
            IsSuccess = true;
        }

        public bool IsSuccess { get; private set; }

        public string Error { get; private set; }

        public string RawResult { get; set; }

        public ResponseResult Result { get; set; }

        /// <summary>
        /// Returns this, so calls chain as SetError(...).SetResult(...).
        /// </summary>
        public BaseResponse SetError(string errorMessage = null)
        {
            IsSuccess = false;
            Error = errorMessage;

            return this;
        }


        public BaseResponse SetResult(string rawResult, ResponseResult responseResult)
        {
            RawResult = rawResult;
            Result = responseResult;
            return this;
        }
    }
}
