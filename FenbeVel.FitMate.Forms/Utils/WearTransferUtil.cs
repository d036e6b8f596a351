/*
 * Encodes flat string dictionaries as text and parses that text back: a key and its value are
 * joined by a doubled tilde, fields by a doubled backtick, and objects by a doubled æ.
 * Deserialization never sets properties itself. It hands each key/value pair, with the object
 * being built, to the caller's resolveAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FenbeVel.FitMate.Forms.Utils {
    public static class WearTransferUtil {
        /// <summary>
        /// Scans char by char: a delimiter char arms a pair, its second copy completes it, and
        /// plain chars go to the key or the value depending on which pair last completed. For
        /// example, "a~~1``b~~2" resolves (a,1) at the backtick pair and (b,2) after the loop.
        /// </summary>
        public static T DeserializeObject<T> ( string str, Action<T, string, string> resolveAction ) where T : class, new() {
            if ( string.IsNullOrWhiteSpace ( str ) )
                return null;

            T ent = new T ();
            char current = '`';
            char last = '`';
            int count = 0;
            StringBuilder key = new StringBuilder ();
            string keyFragment = null;
            StringBuilder value = new StringBuilder ();

            foreach ( char c in str )
            {
                if ( c == current )
                {
                    count++;

                    if ( count == 2 )
                    {
                        last = c;
                        count = 0;

                        if ( current == '~' )
                        {
                            keyFragment = key.ToString ();
                            key.Clear ();
                        }
                        else if ( current == '`' )
                        {
                            resolveAction.Invoke ( ent, keyFragment, value.ToString () );
                            value.Clear ();
                        }
                    }
                }
                else if ( ( c == '~' ) || ( c == '`' ) )
                {
                    current = c;
                    count = 1;
                }
                else
                {
                    if ( last == '`' )
                        key.Append ( c );
                    else
                        value.Append ( c );
                }
            }

            // The last field has no trailing backtick pair, so it is flushed here; non-blank input
            // with no tilde pair returns a new T with nothing resolved.
            if ( !string.IsNullOrEmpty ( keyFragment ) && last == '~' )
                resolveAction.Invoke ( ent, keyFragment, value.ToString () );

            return ent;
        }

        public static List<T> DeserializeObjects<T> ( string str, Action<T, string, string> resolveAction ) where T : class, new() {
            var entities = new List<T> ();

            if ( string.IsNullOrWhiteSpace ( str ) )
                return entities;

            T ent = new T ();
            char current = 'æ';
            char last = '`';
            int count = 0;
            StringBuilder key = new StringBuilder ();
            string keyFragment = null;
            StringBuilder value = new StringBuilder ();

            foreach ( char c in str )
            {
                if ( c == current )
                {
                    count++;

                    if ( count == 2 )
                    {
                        count = 0;
                        last = c;

                        if ( current == '~' )
                        {
                            keyFragment = key.ToString ();
                            key.Clear ();
                        }
                        else if ( current == '`' )
                        {
                            resolveAction.Invoke ( ent, keyFragment, value.ToString () );
                            value.Clear ();
                        }
                        else if ( current == 'æ' )
                        {
                            resolveAction.Invoke ( ent, keyFragment, value.ToString () );
                            value.Clear ();
                            entities.Add ( ent );
                            ent = new T ();
                        }
                    }
                }
                else if ( c == '~' || c == '`' || c == 'æ' )
                {
                    current = c;
                    count = 1;
                }
                else
                {
                    if ( last == '`' || last == 'æ' )
                        key.Append ( c );
                    else
                        value.Append ( c );
                }
            }

            // The final object has no trailing æ pair, so it is resolved and added here only when
            // its last completed pair was a tilde pair.
            if ( !string.IsNullOrEmpty ( keyFragment ) && last == '~' )
            {
                resolveAction.Invoke ( ent, keyFragment, value.ToString () );
                entities.Add ( ent );
            }

            return entities;
        }

        public static string SerializeObject ( Dictionary<string, string> fields ) {
            // Pairs come out in the dictionary's enumeration order; an empty dictionary yields an
            // empty string.
            return string.Join ( "``", fields.Select ( pair => pair.Key + "~~" + pair.Value ) );
        }

        public static string SerializeObjects ( IEnumerable<Dictionary<string, string>> objects ) {
            // The separator goes only between objects, which is why the reader flushes the final
            // object after its loop.
            return string.Join ( "ææ", objects.Select ( fields => SerializeObject ( fields ) ) );
        }
    }
}
