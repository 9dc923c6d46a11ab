/*
 * Runs an IO action and turns failures that arrive as AggregateException into BatchException
 * result codes, judged by the exact type of the inner exception. Recoverable types are retried
 * after a 10-second sleep. Argument-style errors map to ARGUMENT_ERROR. A wrapped BatchException
 * is rethrown unchanged, and any other type becomes UNCATEGORIZED_BATCH_ERROR. Exceptions not
 * wrapped in AggregateException pass straight out with no retry. Both Do overloads bracket the
 * work with LOG.Push and LOG.Pop, so log context is restored on every exit.
 */
using Elysium.K2.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;

namespace Elysium.K2.Batch
{
    public class IO
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(IO));
        /// <summary>
        /// Extra attempts after the first. With 2, an action runs at most three times, with two
        /// waits between attempts.
        /// </summary>
        private static readonly int RETRY = 2;
        /// <summary>
        /// Milliseconds; 10000 is 10 seconds.
        /// </summary>
        private static readonly int INTERVAL = 10000;  // wait for remote something got recovered

        /// <summary>
        /// Picks the result code used when a recoverable error runs out of retries or an
        /// irrecoverable one occurs, based on which kind of operation failed.
        /// </summary>
        private static readonly Dictionary<IOType, string> RESULT_CODE_MAP = new Dictionary<IOType, string>
        {
            {IOType.InfoLocal, Common.ResultCode.FILE_ERROR},
            {IOType.InfoRemote, Common.ResultCode.REMOTE_FILE_ERROR},
            {IOType.ListLocal, Common.ResultCode.FILE_ERROR },
            {IOType.ListRemote, Common.ResultCode.REMOTE_FILE_ERROR},
            {IOType.MkdirLocal, Common.ResultCode.LOCAL_MKDIR_ERROR},
            {IOType.MkdirRemote, Common.ResultCode.REMOTE_MKDIR_ERROR},
            {IOType.ReadLocal, Common.ResultCode.FILE_ERROR},
            {IOType.ReadRemote, Common.ResultCode.REMOTE_FILE_ERROR},
            {IOType.WriteLocal, Common.ResultCode.FILE_ERROR},
            {IOType.WriteRemote, Common.ResultCode.REMOTE_FILE_ERROR},
            {IOType.CopyLocalToRemote, Common.ResultCode.FILE_TRANSMIT_ERROR},
            {IOType.CopyRemoteToLocal, Common.ResultCode.FILE_TRANSMIT_ERROR},
            {IOType.MoveLocalToRemote, Common.ResultCode.FILE_TRANSMIT_ERROR},
            {IOType.MoveRemoteToLocal, Common.ResultCode.FILE_TRANSMIT_ERROR},
            {IOType.ReadRemoteWriteLocal, Common.ResultCode.FILE_TRANSMIT_ERROR},
            {IOType.ReadLocalWriteRemote, Common.ResultCode.FILE_TRANSMIT_ERROR},
            {IOType.DeleteLocal, Common.ResultCode.FILE_ERROR},
            {IOType.DeleteRemote, Common.ResultCode.REMOTE_FILE_ERROR}
        };
        /// <summary>
        /// Looked up by exact type, so a subclass that is not listed here does not count as
        /// recoverable.
        /// </summary>
        private static readonly Dictionary<Type, bool> RECOVERABLE_IO_ERRORS = new Dictionary<Type, bool>
        {
            { typeof(UnauthorizedAccessException), true },
            { typeof(SecurityException), true },
            { typeof(IOException), true },
            { typeof(DirectoryNotFoundException), true },
            { typeof(FileNotFoundException), true },
        };

        /// <summary>
        /// Empty, so no type currently takes the irrecoverable branch.
        /// </summary>
        private static readonly Dictionary<Type, bool> IRRECOVERABLE_IO_ERRORS = new Dictionary<Type, bool>
        {
            // example: memory not enough, network error, disk full ...
        };

        /// <summary>
        /// Checked after the recoverable table. PathTooLongException derives from IOException, but
        /// because lookup is by exact type it lands here and becomes ARGUMENT_ERROR.
        /// </summary>
        private static readonly Dictionary<Type, bool> ERRORS_CAUSED_BY_INVALID_REQUEST = new Dictionary<Type, bool>
        {
            { typeof(ArgumentException), true },
            { typeof(ArgumentNullException), true },
            { typeof(NotSupportedException), true },
            { typeof(PathTooLongException), true },
        };

        public static void Do(IOType manipType, Action action)
        {
            int retryRemains = RETRY;
            LOG.Push("IO", manipType);
            try
            {
                while (true)
                {
                    try
                    {
                        action.Invoke();
                        // Leaves the loop only after the action completes. StillHandleable either
                        // returns a new count, which leads to a retry, or throws.
                        break;
                    }
                    catch (AggregateException age)
                    {
                        retryRemains = StillHandleable(age, manipType, retryRemains);

                        WaitToBeRecovered();
                    }
                }
            }
            finally
            {
                LOG.Pop("IO");
            }
        }

        public static T Do<T>(IOType manipType, Func<T> action)
        {
            int retryRemains = RETRY;
            LOG.Push("IO", manipType);
            try
            {
                while (true)
                {
                    try
                    {
                        // Returning from inside try still runs the finally below, so Pop happens
                        // on success too.
                        return action.Invoke();
                    }
                    catch (AggregateException e)
                    {
                        retryRemains = StillHandleable(e, manipType, retryRemains);

                        WaitToBeRecovered();
                    }
                }
            }
            finally
            {
                LOG.Pop("IO");
            }
        }

        private static void WaitToBeRecovered()
        {
            LOG.Log("start waiting IO for being recovered, for {0} seconds", INTERVAL / 1000);
            Thread.Sleep(INTERVAL);
        }

        /// <summary>
        /// Returns the decremented retry count when another attempt is allowed, and throws
        /// otherwise. Trace with 2: the first failure returns 1, the second returns 0, and the
        /// third throws.
        /// </summary>
        private static int StillHandleable(AggregateException age, IOType ioType, int retryRemains = 2)
        {
            // Only the first inner exception is examined; any others in the aggregate are ignored.
            Exception caught = age.InnerException;
            if (caught == null)
            {
                LOG.Log("causeless exception has been thrown during IO", age);
                throw age;
            }

            Type errType = caught.GetType();
            // Exact type match means a BatchException raised inside the action keeps its own
            // resultCode instead of being re-wrapped.
            if (errType == typeof(BatchException)) // intended shutdown when timeoute
            {
                LOG.Log("intended exception has been thrown during IO: message: {0}", caught.Message);
                throw caught;
            }

            // from apps perspective (thrown from disk access)
            if (RECOVERABLE_IO_ERRORS.ContainsKey(errType))
            {
                LOG.Log("possibly-recoverable exception occurred during IO: {0}", caught.Message);
                // Zero remaining means the final attempt has just failed.
                if (retryRemains >= 1)
                {
                    LOG.Log("will retry later ({0} trial remains)", retryRemains - 1);
                    return retryRemains - 1;
                }

                LOG.Log("tried {0} times, but was not recovered", RETRY, caught);
                throw new BatchException(caught)
                {
                    resultCode = RESULT_CODE_MAP[ioType]
                };
            }

            if (ERRORS_CAUSED_BY_INVALID_REQUEST.ContainsKey(errType))
            {
                LOG.Log("user gave bad file path", caught);
                throw new BatchException(caught)
                {
                    resultCode = Common.ResultCode.ARGUMENT_ERROR
                }; // abnormal end entire job
            }

            // from disk perspective (thrown by infrastructure)
            if (IRRECOVERABLE_IO_ERRORS.ContainsKey(errType))
            {
                LOG.Log("possibly-irrecoverable exception occurred during IO", caught);
                throw new BatchException(caught)
                {
                    resultCode = RESULT_CODE_MAP[ioType]
                };
            }

            // Anything unlisted, including subclasses of listed types, ends here.
            LOG.Log("unintended exception has been thrown during IO", caught);
            throw new BatchException(caught)
            {
                resultCode = Common.ResultCode.UNCATEGORIZED_BATCH_ERROR
            };
        }
    }
}
