/*
 * Exception that carries a StandardError code; the message-only constructor marks it Generic, and
 * the renderer control wrappers copy Error into their result.
 */
namespace MediaController.MediaRenderer
{
    using System;

    public class StandardErrorException : ApplicationException
    {
        public StandardErrorException(string message)
            : base(message)
        {
            this.Error = StandardError.Generic;
        }

        public StandardErrorException(StandardError error)
        {
            this.Error = error;
        }

        public StandardError Error {  get; private set; }
    }
}
