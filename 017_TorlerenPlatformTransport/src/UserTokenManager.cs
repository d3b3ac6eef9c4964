using Torleren.Platform.Net.Message;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Keeps a two-way map between users and tokens; each user maps to one token, while the token
    /// map may hold several tokens for one user.
    /// </summary>
    public class UserTokenManager
    {
        #region Private Properties

        private Dictionary<IUserToken, IUser> _tokenToUser = new Dictionary<IUserToken, IUser>();
        private Dictionary<IUser, IUserToken> _userToToken = new Dictionary<IUser, IUserToken>();

        /// <summary>
        /// Tokens come from GetNextToken on this value, so each new token follows the one issued
        /// before it.
        /// </summary>
        private IUserToken _currentToken = new UserToken();

        #endregion Private Properties

        /// <summary>
        /// Get currently active token
        /// </summary>
        public IUserToken GetCurrentToken() => _currentToken;

        /// <summary>
        /// Gets the token associated with the user
        /// </summary>
        public bool TryGetValue(IUser user, out IUserToken token)
        {
            return _userToToken.TryGetValue(user, out token);
        }

        /// <summary>
        /// Gets the user associated with the token
        /// </summary>
        public bool TryGetValue(IUserToken token, out IUser user)
        {
            return _tokenToUser.TryGetValue(token, out user);
        }

        /// <summary>
        /// Associates a user to a token for reference tracking
        /// </summary>
        public void AddUserReferenceWithToken(IUser user, IUserToken token)
        {
            // An existing mapping is never overwritten in either direction, so a user that already
            // has a token keeps it.
            IUserToken _;
            if (!TryGetValue(user, out _))
            {
                _userToToken[user] = token;
            }

            // Checked on its own, so the token may be mapped to the user even when the user kept
            // an older token.
            if (!TryGetValue(token, out IUser __))
            {
                _tokenToUser[token] = user;
            }
        }

        /// <summary>
        /// Create a new token and associate it with a user
        /// </summary>
        public void AddUserReference(IUser user, out IUserToken token)
        {
            // A user that already has a token gets that token back and no new token is issued.
            if(!TryGetValue(user, out token)) 
            {
                _currentToken = _currentToken.GetNextToken();
                _tokenToUser[_currentToken] = user;
                _userToToken[user] = _currentToken;
                token = _currentToken;
            }
        }

        /// <summary>
        /// Removes association of a user to the collection of tokens associated to it and all references to the user
        /// </summary>
        public void RemoveUserReference(IUser user)
        {
            // Only the token in the user map is removed first; the scan below removes further
            // tokens pointing to the same user.
            if (_userToToken.TryGetValue(user, out IUserToken token))
            {
                _tokenToUser.Remove(token);
                if (_tokenToUser.ContainsValue(user))
                {
                    // Keys are copied to a list because removing from a dictionary during
                    // enumeration throws.
                    foreach (IUserToken key in _tokenToUser.Keys.ToList()) 
                    {
                        if (user.Equals(_tokenToUser[key]))
                        {
                            _tokenToUser.Remove(key);
                        }
                    }
                }
            }
            // Runs even when the user had no token, so an unknown user is a no-op.
            _userToToken.Remove(user);
        }
    }
}
