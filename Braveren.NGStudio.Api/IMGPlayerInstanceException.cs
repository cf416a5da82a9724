/*
 * Exception type with no message or data; only its type carries meaning.
 */
using System;
using AF = Braveren.AppFramework;
using AM = Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public class IMGPlayerInstanceException : Exception
    {
        public IMGPlayerInstanceException()
        {
        }
    }
}
