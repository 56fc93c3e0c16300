/*
 * Contract for masking password values in JSON text, with an OnError event and Dispose;
 * JSONHidePassword implements it.
 */
using System;
using LogCmdlet.API.Enums;
using Newtonsoft.Json;

namespace LogCmdlet.API.Interfaces
{
    public interface IJSONHidePassword : IDisposable
    {
        event EventHandler<string> OnError;

        string HidePassword(string json);

        string HidePassword(string json, Formatting formatting, PasswordBehavior passwordBehavior);
    }
}
