/*
 * Keeps per-user UI settings as string pairs in a cookie named TALDAVELReporting, separate from
 * the auth cookie. The constructor parses the incoming cookie into a dictionary; the typed
 * properties wrap GetItem and SetItem, turning stored strings into ints, bools, dates and lists
 * and falling back to defaults when a value is missing or unparsable. SetItem marks the profile
 * modified and raises ItemChanged, and Save writes the whole dictionary back as a cookie only when
 * something changed. Page calls Save when it unloads.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace CYBEZA.Web
{
        /// <summary>
        /// Holds one user's settings for the length of a request; the owning User is kept so
        /// AccountCodeStructure can fall back to its account structure.
        /// </summary>
        public class UserProfile
        {
            #region Members
            /// <summary>
            /// Set by SetItem and not cleared here; Save writes the cookie only when it is true.
            /// </summary>
            private bool modified;
            /// <summary>
            /// StringDictionary compares keys case-insensitively and stores them in lower case, so
            /// the mixed casing of key literals below reaches the same entries.
            /// </summary>
            private StringDictionary data;
            private User user;
            #endregion

            #region Constructors
            public UserProfile(User user)
            {
                modified = false;
                data = new StringDictionary();
                this.user = user;

                // Reads the request cookie, so a profile can only be built while
                // HttpContext.Current exists.
                HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies["TALDAVELReporting"];

                if (cookie != null)
                {
                    string rawData = cookie.Value;

                    // Example: "graph=Y&month=3" yields GRAPH with Y and MONTH with 3; a piece
                    // with no '=' or with more than one is skipped because Split gives other than
                    // two parts. Keys and values are URL-decoded.
                    string[] nameValuePair = rawData.Split('&');

                    foreach (string pair in nameValuePair)
                    {
                        string[] kv = pair.Split('=');
                        if (kv.Length == 2)
                        {
                            // Add throws ArgumentException when the cookie repeats a key in any
                            // casing.
                            data.Add(System.Web.HttpContext.Current.Server.UrlDecode(kv[0]), System.Web.HttpContext.Current.Server.UrlDecode(kv[1]));
                        }
                    }
                }
            }
            #endregion

            #region Methods

            /// <summary>
            /// Gets and sets expanded entries in the tree view on the spreadsheet page as a comma delimited string.
            /// </summary>
            public List<string> SpreedsheetExpandedNodes
            {
                get
                {
                    List<string> result = new List<string>();
                    // Stored as one comma-joined string; empty pieces are dropped, so "a,,b" gives
                    // [a, b] and a missing key gives an empty list.
                    string exp = GetItem("SPREEDSHEETEXPANDEDNODES");
                    foreach (string entry in exp.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        result.Add(entry);
                    }
                    return result;
                }
                set
                {
                    // Joins with commas, which the getter reverses as long as no entry itself
                    // contains a comma.
                    SetItem("SPREEDSHEETEXPANDEDNODES", String.Join(",",value.ToArray()));
                }
            }

            /// <summary>
            /// Gets and sets expanded entries in the tree view on the report page as a comma delimited string.
            /// </summary>
            public List<string> ReportExpandedNodes
            {
                get
                {
                    List<string> result = new List<string>();
                    // Same comma-separated format as SpreedsheetExpandedNodes, under its own key.
                    string exp = GetItem("REPORTEXPANDEDNODES");
                    foreach (string entry in exp.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        result.Add(entry);
                    }
                    return result;
                }
                set
                {
                    SetItem("REPORTEXPANDEDNODES", String.Join(",", value.ToArray()));
                }
            }

            /// <summary>
            /// Gets and sets account search characters.
            /// </summary>
            public int AccountStart
            {
                get
                {
                    int result;

                    // A missing or non-numeric value gives 1; TryParse uses the current culture's
                    // number format.
                    if (!Int32.TryParse(GetItem("ACCOUNTSTART"), out result))
                    {
                        return 1;
                    }

                    return (result);
                }
                set
                {
                    SetItem("ACCOUNTSTART", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets account search length.
            /// </summary>
            public int AccountLength
            {
                get
                {
                    int result;
                    // Falls back to 1 in the same way as AccountStart.
                    if (!Int32.TryParse(GetItem("ACCOUNTLENGTH"), out result))
                    {
                        return 1;
                    }

                    return result;
                }
                set
                {
                    SetItem("ACCOUNTLENGTH", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the date drill down switch.
            /// </summary>
            public bool DateDrillDown
            {
                get
                {
                    // True only for the text "true" in any casing, and a missing key reads as
                    // false; the setter stores bool.ToString(), which is "True" or "False".
                    return GetItem("DATEDRILLDOWN").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
                set
                {
                    SetItem("DATEDRILLDOWN", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the Hide Publish Account switch.
            /// </summary>
            public bool HidePublishAccount
            {
                get
                {
                    // Same true/false convention as DateDrillDown, as are the other three
                    // HidePublish switches.
                    return GetItem("HidePublishAccount").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
                set
                {
                    SetItem("HidePublishAccount", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the Hide Publish Global switch.
            /// </summary>
            public bool HidePublishGlobal
            {
                get
                {
                    return GetItem("HidePublishGlobal").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
                set
                {
                    SetItem("HidePublishGlobal", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the Hide Publish Group switch.
            /// </summary>
            public bool HidePublishGroup
            {
                get
                {
                    return GetItem("HidePublishGroup").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
                set
                {
                    SetItem("HidePublishGroup", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the Hide Publish User switch.
            /// </summary>
            public bool HidePublishUser
            {
                get
                {
                    return GetItem("HidePublishUser").Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
                set
                {
                    SetItem("HidePublishUser", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the date keyword.
            /// </summary>
            public string DateKeyword
            {
                get
                {
                    // Empty and missing both read as "PREMON", so storing an empty string brings
                    // back the default.
                    if (GetItem("DATEKEYWORD").Length > 0)
                    {
                        return GetItem("DATEKEYWORD");
                    }
                    else
                    {
                        return "PREMON";
                    }
                }
                set
                {
                    SetItem("DATEKEYWORD", value);
                }
            }

            /// <summary>
            /// Gets and sets the start date.
            /// </summary>
            public DateTime DateStart
            {
                get
                {
                    DateTime result;
                    // Parses only the exact year-month-day form the setter writes; anything else
                    // gives DateTime.Today, which is today at midnight.
                    if (!DateTime.TryParseExact(GetItem("DATESTART"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    {
                        return DateTime.Today;
                    }

                    return result;
                }
                set
                {
                    // Written with the invariant culture so the getter's exact parse accepts what
                    // was stored.
                    SetItem("DATESTART", value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// Gets and sets the end date.
            /// </summary>
            public DateTime DateEnd
            {
                get
                {
                    DateTime result;
                    // Same format and today fallback as DateStart.
                    if (!DateTime.TryParseExact(GetItem("DATEEND"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    {
                        return DateTime.Today;
                    }

                    return result;
                }
                set
                {
                    SetItem("DATEEND", value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// Gets and sets the account code structure.
            /// </summary>
            public string AccountCodeStructure
            {
                get
                {
                    // An empty stored value falls back to the owning User's AccountStructure, the
                    // value loaded at logon.
                    return GetItem("ACCOUNTCODESTRUCTURE").Equals(String.Empty) ? user.AccountStructure : GetItem("ACCOUNTCODESTRUCTURE");
                }
                set
                {
                    SetItem("ACCOUNTCODESTRUCTURE", value);
                }
            }

            /// <summary>
            /// Gets and sets the start search character for the account code.
            /// </summary>
            public string AccountCodeStart
            {
                get
                {
                    // Returns an empty string when unset; no default is applied, unlike
                    // DateKeyword or InvoiceNumber.
                    return GetItem("ACCOUNTCODESTART");
                }
                set
                {
                    SetItem("ACCOUNTCODESTART", value);
                }
            }

            /// <summary>
            /// Gets and sets the end search character for the account code.
            /// </summary>
            public string AccountCodeEnd
            {
                get
                {
                    return GetItem("ACCOUNTCODEEND");
                }
                set
                {
                    SetItem("ACCOUNTCODEEND", value);
                }
            }

            /// <summary>
            /// Gets and sets the invoice number to include in the search.
            /// </summary>
            public string InvoiceNumber
            {
                get
                {
                    // Empty or missing reads as "1".
                    if (GetItem("INVOICENUMBER").Length > 0)
                    {
                        return GetItem("INVOICENUMBER");
                    }
                    else
                    {
                        return "1";
                    }
                }
                set
                {
                    SetItem("INVOICENUMBER", value);
                }
            }

            /// <summary>
            /// Gets and sets the invoice search level. The invoice is matched on the level and
            /// all levels above.
            /// </summary>
            public int InvoiceLevel
            {
                get
                {
                    int result;

                    // Defaults to 1 when missing or non-numeric.
                    if (!Int32.TryParse(GetItem("INVOICELEVEL"), out result))
                    {
                        return 1;
                    }

                    return result;
                }
                set
                {
                    SetItem("INVOICELEVEL", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the graph selection.
            /// </summary>
            public string Graph
            {
                get
                {
                    // Empty or missing reads as "N".
                    if (GetItem("GRAPH").Length > 0)
                    {
                        return GetItem("GRAPH");
                    }
                    else
                    {
                        return "N";
                    }
                }
                set
                {
                    SetItem("GRAPH", value);
                }
            }

            /// <summary>
            /// Gets and sets the transaction type.
            /// </summary>
            public string TransactionType
            {
                get
                {
                    // Empty or missing reads as "A".
                    if (GetItem("TRANSACTIONTYPE").Length > 0)
                    {
                        return GetItem("TRANSACTIONTYPE");
                    }
                    else
                    {
                        return "A";
                    }
                }
                set
                {
                    SetItem("TRANSACTIONTYPE", value);
                }
            }

            /// <summary>
            /// Gets and sets the identifier number.
            /// </summary>
            public string IdentifierNumber
            {
                get
                {
                    // The key's casing differs from its neighbours, but lookups ignore case.
                    return GetItem("IdentifierNumber");

                }
                set
                {
                    SetItem("IdentifierNumber", value);
                }
            }

            /// <summary>
            /// Gets and sets Identifier 1
            /// </summary>
            public string Ident1
            {
                get
                {
                    // Ident1 through Ident5 are plain strings under keys IDENT1 to IDENT5, empty
                    // when unset.
                    return GetItem("IDENT1");
                }
                set
                {
                    SetItem("IDENT1", value);
                }
            }

            /// <summary>
            /// Gets and sets Identifier 2
            /// </summary>
            public string Ident2
            {
                get
                {
                    return GetItem("IDENT2");
                }
                set
                {
                    SetItem("IDENT2", value);
                }
            }

            /// <summary>
            /// Gets and sets Identifier 3
            /// </summary>
            public string Ident3
            {
                get
                {
                    return GetItem("IDENT3");
                }
                set
                {
                    SetItem("IDENT3", value);
                }
            }

            /// <summary>
            /// Gets and sets Identifier 4
            /// </summary>
            public string Ident4
            {
                get
                {
                    return GetItem("IDENT4");
                }
                set
                {
                    SetItem("IDENT4", value);
                }
            }

            /// <summary>
            /// Gets and sets Identifier 5
            /// </summary>
            public string Ident5
            {
                get
                {
                    return GetItem("IDENT5");
                }
                set
                {
                    SetItem("IDENT5", value);
                }
            }

            /// <summary>
            /// Gets and sets RateCode 1
            /// </summary>
            public string RateCode1
            {
                get
                {
                    // RateCode1 through RateCode5 follow the same plain-string pattern under
                    // RATECODE1 to RATECODE5.
                    return GetItem("RATECODE1");
                }
                set
                {
                    SetItem("RATECODE1", value);
                }
            }

            /// <summary>
            /// Gets and sets RateCode 2
            /// </summary>
            public string RateCode2
            {
                get
                {
                    return GetItem("RATECODE2");
                }
                set
                {
                    SetItem("RATECODE2", value);
                }
            }

            /// <summary>
            /// Gets and sets RateCode 3
            /// </summary>
            public string RateCode3
            {
                get
                {
                    return GetItem("RATECODE3");
                }
                set
                {
                    SetItem("RATECODE3", value);
                }
            }

            /// <summary>
            /// Gets and sets RateCode 4
            /// </summary>
            public string RateCode4
            {
                get
                {
                    return GetItem("RATECODE4");
                }
                set
                {
                    SetItem("RATECODE4", value);
                }
            }

            /// <summary>
            /// Gets and sets RateCode 5
            /// </summary>
            public string RateCode5
            {
                get
                {
                    return GetItem("RATECODE5");
                }
                set
                {
                    SetItem("RATECODE5", value);
                }
            }

            /// <summary>
            /// Gets and sets the rate group.
            /// </summary>
            public int RateGroup
            {
                get
                {
                    int result;

                    // Missing or non-numeric gives 0, as with TopN, while most other integer
                    // settings default to 1.
                    if (!Int32.TryParse(GetItem("RateGroup"), out result))
                    {
                        return 0;
                    }

                    return result;
                }
                set
                {
                    SetItem("RateGroup", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the subtotal length.
            /// </summary>
            public string SubtotalLength
            {
                get
                {
                    // Kept as text without parsing, so any string round-trips unchanged.
                    return GetItem("SUBTOTALLENGTH");
                }
                set
                {
                    SetItem("SUBTOTALLENGTH", value);
                }
            }

            /// <summary>
            /// Gets and sets the start transaction selection.
            /// </summary>
            public string StartValue
            {
                get
                {
                    return GetItem("STARTVALUE");
                }
                set
                {
                    SetItem("STARTVALUE", value);
                }
            }

            /// <summary>
            /// Gets and sets the end transaction selection.
            /// </summary>
            public string EndValue
            {
                get
                {
                    return GetItem("ENDVALUE");
                }
                set
                {
                    SetItem("ENDVALUE", value);
                }
            }

            /// <summary>
            /// Gets and sets the starting transaction ID.
            /// </summary>
            public string TransIDStart
            {
                get
                {
                    // TransIDStart and TransIDEnd use the keys TRANSSTART and TRANSEND, not their
                    // property names.
                    return GetItem("TRANSSTART");
                }
                set
                {
                    SetItem("TRANSSTART", value);
                }
            }

            /// <summary>
            /// Gets and sets the ending transaction ID.
            /// </summary>
            public string TransIDEnd
            {
                get
                {
                    return GetItem("TRANSEND");
                }
                set
                {
                    SetItem("TRANSEND", value);
                }
            }

            /// <summary>
            /// Gets and sets the maximum items.
            /// </summary>
            public int TopN
            {
                get
                {
                    int result;

                    // 0 when missing or non-numeric.
                    if (!Int32.TryParse(GetItem("TOPN"), out result))
                    {
                        return 0;
                    }

                    return result;
                }
                set
                {
                    SetItem("TOPN", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the variance compare selection.
            /// </summary>
            public int VarianceCompare
            {
                get
                {
                    int result;

                    // Stored under VCOMP; 1 when missing or non-numeric.
                    if (!Int32.TryParse(GetItem("VCOMP"), out result))
                    {
                        return 1;
                    }

                    return result;
                }
                set
                {
                    SetItem("VCOMP", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the month.
            /// </summary>
            public int Month
            {
                get
                {
                    int result;

                    if (!Int32.TryParse(GetItem("MONTH"), out result))
                    {
                        // Falls back to the month of DateTime.Today, evaluated on each read, so
                        // the default follows the calendar.
                        return DateTime.Today.Month;
                    }

                    return result;
                }
                set
                {
                    SetItem("MONTH", value.ToString());

                }
            }

            /// <summary>
            /// Gets and sets the year.
            /// </summary>
            public int Year
            {
                get
                {
                    int result;

                    if (!Int32.TryParse(GetItem("YEAR"), out result))
                    {
                        // Falls back to the current year, evaluated on each read.
                        return DateTime.Today.Year;
                    }

                    return result;
                }
                set
                {
                    SetItem("YEAR", value.ToString());
                }
            }

            /// <summary>
            /// Gets and sets the period.
            /// </summary>
            public int Period
            {
                get
                {
                    int result;

                    if (!Int32.TryParse(GetItem("PERIOD"), out result))
                    {
                        // Falls back to the current month number like Month, but is stored under
                        // the separate key PERIOD.
                        return DateTime.Today.Month;
                    }

                    return result;
                }
                set
                {
                    SetItem("PERIOD", value.ToString());
                }
            }

            /// <summary>
            /// Gives access to any key by name, sharing the same dictionary and change tracking as
            /// the typed properties.
            /// </summary>
            public string this[string name]
            {
                get
                {
                    return GetItem(name);
                }
                set
                {
                    SetItem(name, value);
                }
            }

            /// <summary>
            /// Stores the value under the upper-cased name, then raises ItemChanged with the name
            /// as passed and sets modified. Old and new values are not compared, so writing an
            /// unchanged value still makes Save rewrite the cookie.
            /// </summary>
            public void SetItem(string name, string value)
            {
                if (data.ContainsKey(name.ToUpper()))
                {
                    data[name.ToUpper()] = value;
                }
                else
                {
                    data.Add(name.ToUpper(), value);
                }

                // Handlers run before modified is set, so a handler that calls Save during the
                // first change of a request writes nothing.
                OnItemChanged(name);
                modified = true;
            }

            /// <summary>
            /// Matches case-insensitively through the dictionary itself, without the upper-casing
            /// GetItem applies.
            /// </summary>
            public bool HasItem(string key)
            {
                return data.ContainsKey(key);
            }

            /// <summary>
            /// Returns an empty string for a missing key, which the typed getters treat as unset.
            /// </summary>
            public string GetItem(string name)
            {
                if (!data.ContainsKey(name.ToUpperInvariant()))
                {
                    return "";
                }
                return data[name.ToUpperInvariant()];
            }

            /// <summary>
            /// Rebuilds the cookie text as key=value pairs joined by '&amp;', such as
            /// graph=N&amp;month=3, with values URL-encoded and keys written as the dictionary
            /// holds them, in lower case; the counter only suppresses the trailing '&amp;'. Pair
            /// order follows the dictionary's enumeration, not insertion.
            /// </summary>
            private string Serialize()
            {
                StringBuilder result = new StringBuilder ();

                int i = 0;
                foreach (string key in data.Keys)
                {
                    if (i == data.Count - 1)
                    {
                        result.AppendFormat("{0}={1}", key, System.Web.HttpContext.Current.Server.UrlEncode(data[key]));
                    }
                    else
                    {
                        result.AppendFormat("{0}={1}&", key, System.Web.HttpContext.Current.Server.UrlEncode(data[key]));
                    }

                    i++;
                }

                return result.ToString();
            }

            /// <summary>
            /// Writes nothing unless a setter ran during this request. It reuses the incoming
            /// cookie object when present, replaces its value with the whole serialized dictionary
            /// and sets expiry one month from today, so each save extends the cookie's lifetime.
            /// </summary>
            public void Save()
            {
                if (modified)
                {
                    HttpCookie cookie = System.Web.HttpContext.Current.Request.Cookies["TALDAVELReporting"];

                    if (cookie == null)
                    {
                        cookie = new HttpCookie("TALDAVELReporting");
                    }

                    cookie.Value = this.Serialize();
                    cookie.Expires = DateTime.Today.AddMonths(1);

                    // Set replaces any cookie of the same name already added to this response.
                    HttpContext.Current.Response.Cookies.Set(cookie);
                }
            }
            #endregion

            #region Events
            /// <summary>
            /// Raised by SetItem for every write, with the key spelled as the caller passed it.
            /// </summary>
            public event ItemChangedHandler ItemChanged;

            public delegate void ItemChangedHandler(string key);
            /// <summary>
            /// Overridable hook called from SetItem, so a subclass can react to changes without
            /// subscribing.
            /// </summary>
            protected virtual void OnItemChanged(string key)
            {
                if (ItemChanged != null)
                {
                    ItemChanged(key);
                }
            }
            #endregion
        }
}
