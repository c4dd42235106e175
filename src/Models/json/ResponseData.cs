/*
 * Provides the result envelope (Success, Message, Data, Code) in an untyped and a typed form that
 * convert into each other implicitly. Error factories leave Success false and default Code to
 * 99999, while Ok factories set Success and leave Code at 0. The typed Pipe methods chain steps,
 * each stopping at the first failure or null result and passing on only the message. BatchResult
 * folds many typed results into one envelope that separates successes from failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace net.xBei.Models.json
{
    public class ResponseData
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public int Code { get; set; }
        public static ResponseData Error(string msg, object data = null, int code = 99999)
        {
            return new ResponseData()
            {
                Message = msg,
                Data = data,
                Code = code,
            };
        }

        /// <summary>
        /// The value is built as ResponseData&lt;object&gt; and returned through the implicit
        /// conversion. Data is a one-element array describing the bad parameter, and Code is 400.
        /// </summary>
        public static ResponseData BadRequest<T>(string paramName, T rawValue, string errorMessage)
        {
            return new ResponseData<object>()
            {
                Success = false,
                Code = StatusCodes.Status400BadRequest,
                Message = "输入参数错误",
                Data = new[] { new { paramName, rawValue, errorMessage } },
            };
        }

        public static ResponseData<TT> Error<TT>(string msg, TT data, int code = 99999)
        {
            return new ResponseData<TT>()
            {
                Data = data,
                Message = msg,
                Code = code,
            };
        }

        public static ResponseData Ok(object data = null)
        {
            return new ResponseData()
            {
                Success = true,
                Data = data,
            };
        }

        public static ResponseData<TT> Ok<TT>(TT data)
        {
            return new ResponseData<TT>
            {
                Success = true,
                Data = data,
            };
        }


        public class Batch<TResult>
        {
            public IEnumerable<TResult> Success { get; set; }
            public IEnumerable<BatchItem> Fails { get; set; }

            public struct BatchItem
            {
                public string Message { get; set; }
                public int Code { get; set; }

                internal BatchItem(string msg, int code)
                {
                    Message = msg;
                    Code = code;
                }
            }
            /// <summary>
            /// Where and Select are lazy, so resultList is enumerated again each time Success or
            /// Fails is read. Items are split by their own Success flag.
            /// </summary>
            public static Batch<TResult> Create(IEnumerable<ResponseData<TResult>> resultList)
            {
                return new Batch<TResult>()
                {
                    Fails = resultList.Where(i => !i.Success)
                    .Select(i => new BatchItem(i.Message, i.Code)),

                    Success = resultList.Where(i => i.Success)
                    .Select(i => i.Data),
                };
            }

            /// <summary>
            /// Every item goes to Fails regardless of its flag, and Success stays null.
            /// </summary>
            public static Batch<TResult> Fail(IEnumerable<ResponseData<TResult>> resultList)
            {
                return new Batch<TResult>()
                {
                    Fails = resultList
                    .Select(i => new BatchItem(i.Message, i.Code)),
                };
            }
        }

        public static ResponseData<Batch<T>> BatchResult<T>(IEnumerable<ResponseData<T>> resultList)
        {
            // All is true for an empty list, so an empty list is reported as "全部失败" with code
            // 90001.
            if (resultList.All(d => !d.Success))
            {
                return new ResponseData<Batch<T>>()
                {
                    Success = false,
                    Data = Batch<T>.Fail(resultList),
                    Message = "全部失败",
                    Code = 90001
                };
            }
            else
            {
                // Success is true as soon as one item succeeded; the failed items are still listed
                // in Fails.
                return new ResponseData<Batch<T>>()
                {
                    Success = true,
                    Data = Batch<T>.Create(resultList),
                };
            }
        }
    }


    public class ResponseData<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
        public int Code { get; set; }
        public static ResponseData<T> Error(string msg, int code = 99999)
        {
            return new ResponseData<T>()
            {
                Message = msg,
                Code = code,
            };
        }
        public static ResponseData<T> Error(string msg, T data, int code = 99999)
        {
            return new ResponseData<T>()
            {
                Data = data,
                Message = msg,
                Code = code,
            };
        }

        /// <summary>
        /// Only the message is taken from result; Data stays default and Code defaults to 9999.
        /// </summary>
        public static ResponseData<T> Error(ResponseData result, int code = 9999)
        {
            return new ResponseData<T>()
            {
                Message = result.Message,
                Code = code,
            };
        }
        public static ResponseData<T> Ok(T data)
        {
            return new ResponseData<T>
            {
                Success = true,
                Data = data,
            };
        }

        /// <summary>
        /// On failure the message is carried on but the code becomes 99999. A null from action
        /// becomes an error with errorMsg or "异常错误"; for a non-nullable value-type T1 the null test
        /// never matches.
        /// </summary>
        public ResponseData<T1> Pipe<T1>(Func<T, T1> action, string errorMsg = "")
        {
            if (!this.Success)
            {
                return ResponseData<T1>.Error(this.Message);
            }

            var result = action(this.Data);
            if (result is null)
            {
                return ResponseData<T1>.Error(string.IsNullOrWhiteSpace(errorMsg) ? "异常错误" : errorMsg);
            }

            return ResponseData.Ok(result);
        }

        /// <summary>
        /// check runs before action, and both failure paths use the same message.
        /// </summary>
        public ResponseData<T1> Pipe<T1>(Func<T, bool> check, Func<T, T1> action, string errorMsg = "")
        {
            if (!this.Success)
            {
                return ResponseData<T1>.Error(this.Message);
            }

            if (!check(this.Data))
            {
                return ResponseData<T1>.Error(string.IsNullOrWhiteSpace(errorMsg) ? "异常错误" : errorMsg);
            }

            var result = action(this.Data);
            if (result is null)
            {
                return ResponseData<T1>.Error(string.IsNullOrWhiteSpace(errorMsg) ? "异常错误" : errorMsg);
            }

            return ResponseData.Ok(result);
        }

        /// <summary>
        /// getError receives the current Data on either failure path. When it returns blank,
        /// errorMsg is used, which may itself be empty.
        /// </summary>
        public ResponseData<T1> Pipe<T1>(Func<T, bool> check, Func<T, T1> action, Func<T, string> getError, string errorMsg = "")
        {
            if (!this.Success)
            {
                return ResponseData<T1>.Error(this.Message);
            }

            if (!check(this.Data))
            {
                var msg = getError(this.Data);
                return ResponseData<T1>.Error(string.IsNullOrWhiteSpace(msg) ? errorMsg : msg);
            }

            var result = action(this.Data);
            if (result is null)
            {
                var msg = getError(this.Data);
                return ResponseData<T1>.Error(string.IsNullOrWhiteSpace(msg) ? errorMsg : msg);
            }

            return ResponseData.Ok(result);
        }


        /// <summary>
        /// Returns the same instance either way, so action can only affect the result by mutating
        /// it.
        /// </summary>
        public ResponseData<T> Catch(Func<ResponseData<T>, bool> checkFail, Action<ResponseData<T>> action)
        {
            if (!checkFail(this))
            {
                return this;
            }

            action(this);
            return this;
        }
        /// <summary>
        /// Returns this unchanged when it succeeded with non-null Data; otherwise it returns a new
        /// error carrying the old message or errorMsg.
        /// </summary>
        public ResponseData<T> CheckNull(string errorMsg)
        {
            if (!this.Success)
            {
                return ResponseData<T>.Error(this.Message);
            }

            if (this.Data is null)
            {
                return ResponseData<T>.Error(errorMsg);
            }
            return this;
        }

        /// <summary>
        /// Both this method and IsSuccess call func only when Success is true and Data is non-null;
        /// otherwise they return dv, so a successful result with null Data also yields dv.
        /// </summary>
        public TResult Pipe<TResult>(Func<T, TResult> func, TResult dv) => this.Success && this.Data != null ? func(this.Data) : dv;
        public TResult IsSuccess<TResult>(Func<T, TResult> func, TResult  dv) => this.Success && this.Data != null ? func(this.Data) : dv;
        /// <summary>
        /// Data is kept only if it is a T. For example, Data "abc" converted to
        /// ResponseData&lt;int&gt; gives Data 0, while Success, Code and Message are copied.
        /// </summary>
        public static implicit operator ResponseData<T>(ResponseData r)
        {
            return new ResponseData<T>()
            {
                Success = r.Success,
                Data = r.Data is T dt ? dt : default,
                Code = r.Code,
                Message = r.Message,
            };
        }
        /// <summary>
        /// Copies all four fields, with Data held as object.
        /// </summary>
        public static implicit operator ResponseData(ResponseData<T> r)
        {
            return new ResponseData() { Success = r.Success, Data = r.Data, Code=r.Code, Message = r.Message};
        }
    }
}
