using System;
using System.Linq;

namespace deploylib.Common.Username
{
    public class UsernameNormalization : IUsernameNormalization
    {
        /// <summary>
        /// Consulted only for input that has no separator at all.
        /// </summary>
        private readonly IWindowsDomain _domain;
        public UsernameNormalization(IWindowsDomain domain)
        {
            _domain = domain;
        }
        
        /// <summary>
        /// Applied in order. For a//b, the / rule first yields a\\b, and the last entry then
        /// collapses it to a\b.
        /// </summary>
        private readonly string[] _badDomainSplitters = new[] {@"/", @"//", @"\\"};


        public INormalizedUsername Normalize(string usernameDomain)
        {
            if (usernameDomain.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(usernameDomain));
            }

            try
            {
                // Remove the \\ start, if a \ is the second character and @ appears in the string
                var slashCount = usernameDomain.Count(c => c == '\\');
                // \CORP\alice loses its leading backslash and becomes CORP\alice, and \alice@corp
                // becomes alice@corp. CORP\a\b has no @ and no leading backslash, so it is
                // rejected. a\b@c passes through unchanged and later parses as domain a, user b@c.
                if (slashCount > 1 || (slashCount == 1 && usernameDomain.Contains("@")))
                {
                    if (usernameDomain[0] == '\\')
                    {
                        usernameDomain = usernameDomain.Substring(1);
                    }
                    // Make sure there wasn't another unexpected one
                    else if (slashCount != 1 && !usernameDomain.Contains("@"))
                    {
                        throw new ArgumentException("Input username/domain contains multiple occurrences of '\\' which are in" +
                                                    " unexpected locations (maximum tolerance is 2: one \\ prefix and another " +
                                                    "\\ as a separator in the middle)", nameof(usernameDomain));
                    }
                }
                
                if (usernameDomain.Contains(@"\"))
                {
                    return ParseTypicalSplitter(usernameDomain);
                }
                return ParseAtypicalSplitters(usernameDomain);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to parse username\\domain string [{usernameDomain}]", ex);
            }
        }

        private INormalizedUsername ParseTypicalSplitter(string composed)
        {
            if (composed.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(composed));
            }

            try
            {
                // Empty entries are dropped, so \alice yields a user only, with an empty domain
                // and Unknown format. Three or more parts are rejected.
                var parts = composed.Split(new[] {@"\"}, StringSplitOptions.RemoveEmptyEntries);

                switch (parts.Length)
                {
                    case 1:
                        return new NormalizedUsername
                        {
                            Domain = string.Empty,
                            Username = parts[0],
                            OriginalJoined = composed,
                            SourceFormat = DomainUsernameFormat.Unknown
                        };
                    case 2:
                        return new NormalizedUsername
                        {
                            Domain = parts[0],
                            Username = parts[1],
                            OriginalJoined = composed,
                            SourceFormat = DomainUsernameFormat.DownLevelLogon
                        };
                    default:
                        throw new ArgumentException(
                            $"Username path [{composed}] contains \\ but does not split into clean DOMAIN\\USERNAME");
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to parse typical split pattern from string [{composed}]", ex);
            }
        }

        private INormalizedUsername ParseAtypicalSplitters(string composed)
        {
            try
            {
                // Attempt to detect the separator in use
                if (composed.ContainsAny(_badDomainSplitters))
                {
                    var build = composed;

                    // Convert all '/' and '//' into regular separators
                    foreach (var bad in _badDomainSplitters)
                    {
                        build = build.Replace(bad, @"\");
                    }

                    // Parse again using normal separators
                    return ParseTypicalSplitter(build);
                }

                // Exactly one @ is needed. alice@corp splits into alice and corp, and alice@ gives
                // an empty domain. Two or more @ signs fall through to the bare-name case.
                if (composed.Split('@').Length == 2)
                {
                    var parts = composed.Split('@');

                    return new NormalizedUsername
                    {
                        OriginalJoined = composed,
                        Username = parts[0],
                        Domain = parts[1],
                        SourceFormat = DomainUsernameFormat.UserPrincipalName
                    };
                }

                return new NormalizedUsername
                {
                    OriginalJoined = composed,
                    Username = composed,
                    Domain = _domain.Current,
                    SourceFormat = DomainUsernameFormat.Unknown
                };
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to parse atypical domain/user string [{composed}]", ex);
            }
        }
    }
}
