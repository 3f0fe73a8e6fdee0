/*
 * Exception type with only a parameterless constructor and no members of its own.
 */
using System;

namespace ZALTANIA
{
   public class DocumentInstanceException : Exception
   {
        public DocumentInstanceException() : base()
        {
        }
 }
}
