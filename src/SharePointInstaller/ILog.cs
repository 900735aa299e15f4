/*
 * Declares a four-level logging contract; each level takes a message object and has an overload
 * that also records an exception.
 */
using System;

namespace ElriFen.SharePointInstaller
{
    public interface ILog
    {
        void Info(object message);
        void Info(object message, Exception t);

        void Warn(object message);
        void Warn(object message, Exception t);

        void Error(object message);
        void Error(object message, Exception t);

        void Fatal(object message);
        void Fatal(object message, Exception t);
    }
}
