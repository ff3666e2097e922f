// Stands in for the WCF custom-token sample classes (namespace Microsoft.ServiceModel.Samples.CustomToken) that
// ValriRen.NVR's ONVIF bindings use: a client credential that adds a WS-Security UsernameToken with a
// PasswordDigest (Base64(SHA-1(nonce + created + password))) to every request.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.Text;
using System.Xml;

namespace Microsoft.ServiceModel.Samples.CustomToken
{
    /// <summary>
    /// The user, password and creation time a token is made from. Created is the camera's clock.
    /// </summary>
    public class UsernameInfo
    {
        public UsernameInfo(string user, string pass, DateTime created)
        {
            Username = user;
            Password = pass;
            Created = created;
        }

        public string Username { get; private set; }
        public string Password { get; private set; }
        public DateTime Created { get; private set; }
    }

    /// <summary>
    /// One WS-Security UsernameToken, with a fresh random nonce.
    /// </summary>
    public class UsernameToken : SecurityToken
    {
        public const string TokenType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#UsernameToken";

        private readonly string _id = "uuid-" + Guid.NewGuid().ToString();

        public UsernameToken(UsernameInfo info)
        {
            Info = info;
            Nonce = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(Nonce);
            }
            CreatedText = info.Created.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        public UsernameInfo Info { get; private set; }
        public byte[] Nonce { get; private set; }
        public string CreatedText { get; private set; }

        /// <summary>
        /// Base64(SHA-1(nonce + created + password)), created as written in the token.
        /// </summary>
        public string PasswordDigest
        {
            get
            {
                List<byte> data = new List<byte>(Nonce);
                data.AddRange(Encoding.UTF8.GetBytes(CreatedText));
                data.AddRange(Encoding.UTF8.GetBytes(Info.Password ?? string.Empty));
                using (SHA1 sha1 = SHA1.Create())
                {
                    return Convert.ToBase64String(sha1.ComputeHash(data.ToArray()));
                }
            }
        }

        public override string Id { get { return _id; } }
        public override DateTime ValidFrom { get { return Info.Created.ToUniversalTime(); } }
        public override DateTime ValidTo { get { return DateTime.MaxValue; } }
        public override ReadOnlyCollection<SecurityKey> SecurityKeys { get { return new ReadOnlyCollection<SecurityKey>(new List<SecurityKey>()); } }
    }

    /// <summary>
    /// Asks for the UsernameToken as a supporting token of the binding.
    /// </summary>
    public class UsernameTokenParameters : SecurityTokenParameters
    {
        public UsernameTokenParameters()
        {
        }

        protected UsernameTokenParameters(UsernameTokenParameters other) : base(other)
        {
        }

        protected override SecurityTokenParameters CloneCore()
        {
            return new UsernameTokenParameters(this);
        }

        protected override bool HasAsymmetricKey { get { return false; } }
        protected override bool SupportsClientAuthentication { get { return true; } }
        protected override bool SupportsClientWindowsIdentity { get { return false; } }
        protected override bool SupportsServerAuthentication { get { return false; } }

        protected override SecurityKeyIdentifierClause CreateKeyIdentifierClause(SecurityToken token, SecurityTokenReferenceStyle referenceStyle)
        {
            return new LocalIdKeyIdentifierClause(token.Id, token.GetType());
        }

        protected override void InitializeSecurityTokenRequirement(SecurityTokenRequirement requirement)
        {
            requirement.TokenType = UsernameToken.TokenType;
            requirement.RequireCryptographicToken = false;
        }
    }

    /// <summary>
    /// Client credentials whose token manager hands out and writes the UsernameToken.
    /// </summary>
    public class UsernameClientCredentials : ClientCredentials
    {
        public UsernameClientCredentials(UsernameInfo info)
        {
            Info = info;
        }

        protected UsernameClientCredentials(UsernameClientCredentials other) : base(other)
        {
            Info = other.Info;
        }

        public UsernameInfo Info { get; private set; }

        protected override ClientCredentials CloneCore()
        {
            return new UsernameClientCredentials(this);
        }

        public override SecurityTokenManager CreateSecurityTokenManager()
        {
            return new UsernameClientCredentialsSecurityTokenManager(this);
        }
    }

    public class UsernameClientCredentialsSecurityTokenManager : ClientCredentialsSecurityTokenManager
    {
        private readonly UsernameInfo _info;

        public UsernameClientCredentialsSecurityTokenManager(UsernameClientCredentials credentials) : base(credentials)
        {
            _info = credentials.Info;
        }

        public override SecurityTokenProvider CreateSecurityTokenProvider(SecurityTokenRequirement requirement)
        {
            if (requirement.TokenType == UsernameToken.TokenType)
                return new UsernameTokenProvider(_info);
            return base.CreateSecurityTokenProvider(requirement);
        }

        public override SecurityTokenSerializer CreateSecurityTokenSerializer(SecurityTokenVersion version)
        {
            bool wss11 = version.GetSecuritySpecifications().Contains("http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd");
            return new UsernameTokenSerializer(wss11 ? SecurityVersion.WSSecurity11 : SecurityVersion.WSSecurity10);
        }
    }

    public class UsernameTokenProvider : SecurityTokenProvider
    {
        private readonly UsernameInfo _info;

        public UsernameTokenProvider(UsernameInfo info)
        {
            _info = info;
        }

        protected override SecurityToken GetTokenCore(TimeSpan timeout)
        {
            return new UsernameToken(_info);
        }
    }

    /// <summary>
    /// Writes the UsernameToken into the WS-Security header; other tokens go to the standard
    /// serializer.
    /// </summary>
    public class UsernameTokenSerializer : WSSecurityTokenSerializer
    {
        private const string WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string PASSWORD_DIGEST = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
        private const string BASE64_BINARY = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";

        public UsernameTokenSerializer(SecurityVersion version) : base(version)
        {
        }

        protected override bool CanWriteTokenCore(SecurityToken token)
        {
            return token is UsernameToken || base.CanWriteTokenCore(token);
        }

        protected override void WriteTokenCore(XmlWriter writer, SecurityToken token)
        {
            UsernameToken username_token = token as UsernameToken;
            if (username_token == null)
            {
                base.WriteTokenCore(writer, token);
                return;
            }
            writer.WriteStartElement("wsse", "UsernameToken", WSSE);
            writer.WriteAttributeString("wsu", "Id", WSU, username_token.Id);
            writer.WriteElementString("wsse", "Username", WSSE, username_token.Info.Username);
            writer.WriteStartElement("wsse", "Password", WSSE);
            writer.WriteAttributeString("Type", PASSWORD_DIGEST);
            writer.WriteString(username_token.PasswordDigest);
            writer.WriteEndElement();
            writer.WriteStartElement("wsse", "Nonce", WSSE);
            writer.WriteAttributeString("EncodingType", BASE64_BINARY);
            writer.WriteString(Convert.ToBase64String(username_token.Nonce));
            writer.WriteEndElement();
            writer.WriteElementString("wsu", "Created", WSU, username_token.CreatedText);
            writer.WriteEndElement();
        }
    }
}
