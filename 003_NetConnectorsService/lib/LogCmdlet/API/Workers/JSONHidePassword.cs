/*
 * Parses the text into a JSON token tree and replaces the value of each property whose name
 * contains "password" in any case, at any depth. It then writes the tree back out. Text that
 * cannot be parsed is reported through OnError and yields an empty string, never the original
 * text.
 */
using System;
using System.Linq;
using LogCmdlet.API.Enums;
using LogCmdlet.API.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LogCmdlet.API.Workers
{
    /// <summary>
    /// Masks the value of every property whose name says password, at any depth of a JSON text
    /// </summary>
    public class JSONHidePassword : IJSONHidePassword
    {
        /// <summary>
        /// Replaces the whole value, so a password held in an object or array becomes this single
        /// string too.
        /// </summary>
        private const string Mask = "*****";

        public event EventHandler<string> OnError;

        public string HidePassword(string json)
        {
            // The short form writes compact JSON on a single line.
            return HidePassword(json, Formatting.None, PasswordBehavior.DoNotPassword);
        }

        public string HidePassword(string json, Formatting formatting, PasswordBehavior passwordBehavior)
        {
            try
            {
                var token = JToken.Parse(json);

                // Only objects and arrays can hold properties; a bare string or number passes
                // through unchanged.
                if (token is JContainer container)
                {
                    // The substring test also matches names such as "userPassword" or
                    // "passwordHint". ToList takes a snapshot first, because assigning values
                    // while walking Descendants would change the tree during enumeration.
                    foreach (var property in container.Descendants().OfType<JProperty>()
                                 .Where(p => p.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0).ToList())
                    {
                        // For example {"a":{"userPassword":"x"}} comes out as
                        // {"a":{"userPassword":"*****"}}.
                        property.Value = Mask;
                    }
                }

                return token.ToString(formatting);
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, $"Cannot hide passwords, the text is not JSON: {e.Message}");
                // On any parse failure, including empty text, the caller gets an empty string, so
                // nothing unmasked is passed on.
                return string.Empty;
            }
        }

        public void Dispose()
        {
            OnError = null;
        }
    }
}
