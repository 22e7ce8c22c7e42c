/*
 * Exception type that carries only a message.
 */
using System;

namespace PellaRa.LineGene.Communications
{
    public class ErrorNoticeException: System.Exception
    {
        public ErrorNoticeException(string message) : base(message)
        {
        }
    }
}
