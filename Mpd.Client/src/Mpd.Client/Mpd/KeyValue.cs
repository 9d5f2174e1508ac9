/*
 * Splits one line of a server reply of the form "key: value" at the first ": ".
 */
namespace Mpd
{
    using System;

    public struct KeyValue
    {
        public readonly string Key;
        public readonly string Value;

        public KeyValue(string inputValue) : this()
        {
            var split = inputValue.IndexOf(": ");

            // A line with no separator, such as "OK", becomes a key with an empty value. "Artist:
            // Foo " gives key "Artist" and value "Foo"; only the value is trimmed.
            if (split < 0)
            {
                Key = inputValue;
                Value = string.Empty;
            }
            else
            {
                Key = inputValue.Substring(0, split);
                Value = inputValue.Substring(split + 2).Trim();
            }
        }
    }
}
