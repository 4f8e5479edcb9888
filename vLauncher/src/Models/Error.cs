/*
 * Pairs an error kind from any enum with an optional exception, giving Result-style code a typed
 * error value.
 */
using System;
using CSharpFunctionalExtensions;

namespace vLauncher.Models
{
    public readonly struct Error<T> where T : Enum
    {
        public T ErrorKind { get; init; }

        public Maybe<Exception> Exception { get; init; }

        public Error(T errorKind)
        {
            ErrorKind = errorKind;
            // Without an exception the Maybe is explicitly None.
            Exception = Maybe.None;
        }

        public Error(T errorKind, Exception exception)
        {
            ErrorKind = errorKind;
            // A plain Exception is converted to a Maybe implicitly.
            Exception = exception;
        }

        public Error(T errorKind, Maybe<Exception> exception)
        {
            ErrorKind = errorKind;
            Exception = exception;
        }
    }
}
