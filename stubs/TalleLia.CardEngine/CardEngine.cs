// Stand-in for the card engine, the COM server of the TalleLia type library (021), and the card
// readers it watches. There is no COM here, so it is a .NET class. Readers and cards come from
// CardReader: a card holds its own PIN and what enrollment writes on it (the user's name, its
// nickname, the token id); a card's unique id is the credential data of the smart card,
// contactless or proximity token of the DPFPApi stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RenvaRa;

namespace TalleLia
{
    /// <summary>A card: its kind (a credential type bit), unique id, PIN (null: none) and data.</summary>
    public sealed class Card
    {
        public Card(uint type, byte[] uid, string pin, bool readOnly = false)
        {
            Type = type;
            Uid = uid;
            Pin = pin;
            ReadOnly = readOnly;
        }

        public uint Type { get; }
        public byte[] Uid { get; }
        public string Pin { get; }
        public bool ReadOnly { get; }
        /// <summary>smart_card_userid: the enrolled user, DOMAIN\name (null: none).</summary>
        public string UserName { get; internal set; }
        /// <summary>card_name.</summary>
        public string Nickname { get; internal set; }
        public Guid TokenId { get; internal set; }
    }

    /// <summary>The readers of this machine and the card in each.</summary>
    public static class CardReader
    {
        private static readonly Dictionary<string, Card> readers = new Dictionary<string, Card>();

        internal static event Action<string, Card> Changed;

        public static void Connect(string readerName)
        {
            lock (readers)
                readers[readerName] = null;
        }

        public static void Disconnect(string readerName)
        {
            Remove(readerName);
            lock (readers)
                readers.Remove(readerName);
        }

        public static void Insert(string readerName, Card card)
        {
            lock (readers)
                readers[readerName] = card;
            Changed?.Invoke(readerName, card);
        }

        public static void Remove(string readerName)
        {
            lock (readers)
            {
                if (!readers.ContainsKey(readerName) || readers[readerName] == null)
                    return;
                readers[readerName] = null;
            }
            Changed?.Invoke(readerName, null);
        }

        internal static KeyValuePair<string, Card>[] Readers
        {
            get { lock (readers) return readers.ToArray(); }
        }
    }

    /// <summary>
    /// The engine: reports cards to its listener, identifies a card's user.
    /// </summary>
    public class CardEngine
    {
        private int listener;

        public event _ICardEngineEvents_OnCardPresentedEventHandler OnCardPresented;
        public event _ICardEngineEvents_OnCardRemovedEventHandler OnCardRemoved;

        /// <summary>Reports the cards in the readers, then every change, to the listener.</summary>
        public void Start(int listenerHash)
        {
            listener = listenerHash;
            CardReader.Changed += ReaderChanged;
            foreach (var reader in CardReader.Readers)
                if (reader.Value != null)
                    ReaderChanged(reader.Key, reader.Value);
        }

        public void Stop()
        {
            CardReader.Changed -= ReaderChanged;
        }

        /// <summary>The user the card in the reader was enrolled for, in the name type asked (null: none).</summary>
        public string Identify(string readerName, int nameType)
        {
            var card = CardReader.Readers.FirstOrDefault(r => r.Key == readerName).Value;
            if (card == null)
                throw new COMException("No card in the reader.", InsertedCard.NoCard);
            return card.UserName == null ? null : Native.Translate(card.UserName, nameType);
        }

        private void ReaderChanged(string readerName, Card card)
        {
            if (card == null)
            {
                OnCardRemoved?.Invoke(readerName);
                return;
            }
            OnCardPresented?.Invoke(listener, readerName, new InsertedCard(readerName, card));
        }
    }

    /// <summary>A card presented in a reader, as the engine hands it out.</summary>
    internal sealed class InsertedCard : IUserInsertedCard
    {
        internal const int NoCard = unchecked((int)0x8010000C);
        private const int WrongPin = unchecked((int)0x8010006B);
        private const int WriteProtected = unchecked((int)0x80100028);
        private readonly Card card;

        public InsertedCard(string readerName, Card card)
        {
            ReaderName = readerName;
            this.card = card;
        }

        public uint Type => card.Type;
        public string Name => card.Nickname;
        public bool HasPIN => card.Pin != null;
        public bool ReadOnly => card.ReadOnly;
        public byte[] TokenId => card.TokenId.ToByteArray();
        public CARD_ENROLLMENT_STATUS EnrollmentStatus => card.UserName == null ? CARD_ENROLLMENT_STATUS.CES_FALSE : CARD_ENROLLMENT_STATUS.CES_TRUE;
        public string ReaderName { get; }

        public void Authenticate(IDPUserOperation pUserOperation, string bsPIN)
        {
            CheckPresent();
            CheckPin(bsPIN);
            RenvaRa.TokenCall.Authenticate(Native.TokenOf(card.Type), pUserOperation.Operation, card.Uid);
        }

        /// <summary>Writes the user, nickname and a new token id on the card and enrolls its id.</summary>
        public void Enroll(IDPUserOperation pUserOperation, string bsNickname, string bsPIN)
        {
            CheckPresent();
            if (card.ReadOnly)
                throw new COMException("The card is read-only.", WriteProtected);
            CheckPin(bsPIN);
            RenvaRa.TokenCall.Enroll(Native.TokenOf(card.Type), pUserOperation.Operation, card.Uid);
            card.UserName = pUserOperation.UserName.UserName;
            card.Nickname = bsNickname;
            card.TokenId = Guid.NewGuid();
        }

        public void Delete(IDPUserOperation pUserOperation)
        {
            CheckPresent();
            Native.Delete(card.Type, pUserOperation.Operation);
            card.UserName = null;
            card.TokenId = Guid.Empty;
        }

        public byte[] GetCardId() => card.Uid;

        /// <summary>Clears the card's enrollment data (and with clearAll its name too).</summary>
        public void ClearData(uint operation, string bsPIN, bool bClearAll)
        {
            CheckPresent();
            if (card.ReadOnly)
                throw new COMException("The card is read-only.", WriteProtected);
            CheckPin(bsPIN);
            card.UserName = null;
            card.TokenId = Guid.Empty;
            if (bClearAll)
                card.Nickname = null;
        }

        private void CheckPresent()
        {
            if (!CardReader.Readers.Any(r => r.Key == ReaderName && r.Value == card))
                throw new COMException("The card was removed.", NoCard);
        }

        private void CheckPin(string pin)
        {
            if (card.Pin != null && card.Pin != pin)
                throw new COMException("The PIN is wrong.", WrongPin);
        }
    }

    internal static class Native
    {
        private const ulong SmartCard = 0x4;
        private const ulong ContactlessCard = 0x8;
        private const ulong ProximityCard = 0x10;
        private const uint DomainSamName = 3;

        /// <summary>The token of a card kind: the card's own kind, a vendor card counts as a smart card.</summary>
        public static Guid TokenOf(uint type)
        {
            switch ((ulong)type)
            {
                case ContactlessCard: return new Guid("611D9C74-592C-4C9D-AE8F-DBC01083BFB3");
                case ProximityCard: return new Guid("88C9B624-BA20-44CD-9E00-53660D6865AB");
                default: return new Guid("CB566B91-9D0E-44A1-9323-ECBE3FF55C9D");
            }
        }

        public static void Delete(uint type, uint operation)
        {
            var token = TokenOf(type);
            Check(DPFPTokenDelete(ref token, operation));
        }

        public static string Translate(string userName, int nameType)
        {
            IntPtr translated;
            Check(DPFPTranslateName(userName, DomainSamName, (uint)nameType, out translated));
            try
            {
                return Marshal.PtrToStringUni(translated);
            }
            finally
            {
                DPFPBufferFree(translated);
            }
        }

        private static void Check(int hresult)
        {
            if (hresult < 0)
                Marshal.ThrowExceptionForHR(hresult);
        }

        [DllImport("DPFPApi.dll")] private static extern int DPFPTokenDelete(ref Guid tokenId, uint operation);
        [DllImport("DPFPApi.dll")] private static extern int DPFPTranslateName([MarshalAs(UnmanagedType.LPWStr)] string userName, uint from, uint to, out IntPtr translated);
        [DllImport("DPFPApi.dll")] private static extern void DPFPBufferFree(IntPtr buffer);
    }
}
