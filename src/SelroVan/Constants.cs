/// <summary>
/// Gathers shared compile-time settings: feature flags, fixed ids, PvP timings in milliseconds,
/// version strings, text colour tags and localisation key prefixes. CryptUtil checks a 2048-bit RSA
/// PKCS#1 v1.5 signature over a SHA-1 hash, using a modulus and exponent copied from fixed offsets
/// in a public key byte array.
/// </summary>
public static class Constants
{

	public const bool IS_PREVIEW_BUILD = false;
	/// <summary>
	/// The only member that is static rather than const, so it can be changed at runtime. Const
	/// values are compiled into callers.
	/// </summary>
	public static bool IS_OFFLINE_BUILD = false;
	public const bool GENERATE_OPTIONAL_MISSIONS = false;
    public const bool FACEBOOK_AND_TWITTER_REWARDS = false;

	public const int FREE_CARDS_DECK_ID = 3;

	public const string FAKE_ACCOUNT_FILE = "fake_account_data";
	public const string SAVE_GAME_SUFFIX = "saved_game";

	public const int COMING_SOON_CHAPTER_INDEX = 4;

	public const int TUTORIAL_REWARD_ID = 12;

	public const int CRAFT_TUTORIAL_INDEX1 = 3;
	public const int CRAFT_TUTORIAL_CARD1 = 5030;
	public const int CRAFT_TUTORIAL_INDEX2 = 4;
	public const int CRAFT_TUTORIAL_CARD2 = 191200;

	public const int CRAFT_GROUP_DEFAULT = 0;
	public const int CRAFT_GROUP_NOT_CRAFTABLE = -1;

	public const int MOVE_HINT_MISSIONS_NUM = 3;

    public const int RECONNECT_ATTEMPTS = 3;
    public const float DEVICE_WAKEUP_FROM_SLEEP_TIMER = 5.0f;

    /// <summary>
    /// 5 * 1000 gives 5,000 ms. Callers must treat these values as milliseconds.
    /// </summary>
    public const int PVP_TURN_RESERVE_TIME = 5 * 1000;
    public const int PVP_QTE_RESERVE_TIME = 10 * 1000;
    public const int PVP_START_DELAY = 5 * 1000;
    public const int PVP_LEGENDARY_START_RATING = 1400;
	public const int PVP_MISSION_ID = 1069;

	public const string BUILD_VERSION = "1.1.2";
    public const string REQUIRED_BUILD_VERSION = "1.1.1";
    public const string BETA_BUILD_VERSION = "1.1.3";

    public const int MAX_CARDS_IN_DECK_NUM = 3;//если уже не 3, то поправить во всех базах

    public const float GLITCHES_TIME_DELTA_THRESHOLD = 0.05f; // min time delta for glitches to appear
    public const float GLITCHES_WAIT_TIME_LIMIT = 1; // max glitch loop time

    public const string CARD_TEXT_SPECIAL_COLOR = "[70372F]"; // rotten text
    public const string SQUAD_UPGRADE_HP_COLOR = "[AA903A]"; // squad upgrade hp
    public const string TEXT_PREFIX_CARD_NAME = "CardName_";
	public const string TEXT_PREFIX_CARD_DESCR_TEMPLATE = "CardDescrTemplate_";
	public const string TEXT_PREFIX_CARD_SECOND_NAME = "CardSecondName_";
	public const string TEXT_PREFIX_CARD_BACKSIDE_TEXT = "CardBacksideText_";
}

namespace SelroVan
{
    using System.Security.Cryptography;

    public static class CryptUtil
    {
        /// <summary>
        /// Copies 256 modulus bytes starting at index 33, and 3 exponent bytes starting at 33 + 256
        /// + 2 = 291. The key array must be at least 294 bytes long, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static RSAParameters GetRsaParameters_2048_Bit_PKCS1_v1_5( byte[] publicKey)
        {
            RSAParameters rsaParams = new RSAParameters();

            int offset = 33;
            int modulusLength = 256;
            int exponentOffset = 33 + modulusLength + 2;
            int exponentLength = 3;
            
            byte[] modulus = new byte[modulusLength];
            for (int i = 0; i < modulusLength; i++)
            {
                modulus[i] = publicKey[offset + i];
            }

            byte[] exponent = new byte[exponentLength];
            for (int i = 0; i < exponentLength; i++)
            {
                exponent[i] = publicKey[exponentOffset + i];
            }

            rsaParams.Modulus = modulus;
            rsaParams.Exponent = exponent;

            return rsaParams;
        }

        /// <summary>
        /// Hashes data with SHA-1, imports the extracted key, and checks the signature against that
        /// hash. The deformatter's hash name must match the algorithm used for dataHash. A
        /// non-matching signature returns false.
        /// </summary>
        public static bool VerifySignature_2048_Bit_PKCS1_v1_5( byte[] data, byte[] signature, byte[] publicKey )
        {
            SHA1Managed sha = new SHA1Managed();
            byte[] dataHash = sha.ComputeHash(data);

            RSAParameters rsaParams = GetRsaParameters_2048_Bit_PKCS1_v1_5(publicKey);

            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(2048);
			rsaProvider.ImportParameters(rsaParams);

			RSAPKCS1SignatureDeformatter signatureDeformatter = new RSAPKCS1SignatureDeformatter(rsaProvider);
			signatureDeformatter.SetHashAlgorithm("SHA1");

			return signatureDeformatter.VerifySignature(dataHash, signature);
        }
    }
}
