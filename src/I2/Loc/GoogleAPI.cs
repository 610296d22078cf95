/*
 * Declares TranslationFlag, a byte-sized auto-translation marker, and TranslationRequest, which
 * holds a term, its text, the source language code, the target codes and the results.
 */
using System;
using UnityEngine;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace I2.Loc
{
    using LocalizedString = System.String;   // Use when I2 Localization imported to a plugin

    public enum TranslationFlag : byte
    {
          /// <summary>
          /// AutoTranslated_All is 255, which sets every bit, so it contains both 1 and 2.
          /// </summary>
          AutoTranslated_Normal = 1
        , AutoTranslated_Touch = 2
        , AutoTranslated_All = 255
    }

    public struct TranslationRequest
    {
        public string       Term;
        public string       Text;
        public string       LanguageCode;
        public string[]     TargetLanguagesCode;
        public string[]     Results;
    }
}
