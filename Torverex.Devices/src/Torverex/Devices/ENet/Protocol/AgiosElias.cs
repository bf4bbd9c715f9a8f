using System;
using System.Security.Cryptography;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Session security of the ENet v2 connections: derives the session secrets from the local
    /// device's session values and a challenge, stamps and checks the session keys of the secured
    /// messages (<see cref="CreateSessionKey"/>), and scrambles DMX frame data with a fresh key
    /// per frame (<see cref="EncryptFrame(byte[], byte[], uint)"/>, the newer routine
    /// <see cref="EncryptFrameNew(byte[], byte[], uint)"/>), and makes and checks the challenges of the legacy
    /// connections (<see cref="NewChallenge()"/>, <see cref="IsChallengeAnswered(byte[])"/>). Both ends of a session use this
    /// class, so what one end computes the other end computes alike.
    /// </summary>
    public sealed class AgiosElias
    {
        private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        private byte[] _challenge;

        /// <summary>
        /// Derives the secret of a session from the session values and a challenge.
        /// </summary>
        public static uint SessionSecret(ref AesKeyParameters keyParameters, uint challenge)
        {
            return Mix(Mix(Mix(0x9E3779B9u ^ keyParameters.Key) ^ keyParameters.Iv) ^ challenge);
        }

        /// <summary>
        /// Session key of the message with the given sequence number under the given secret.
        /// </summary>
        public static uint CreateSessionKey(uint sequenceNumber, uint secret)
        {
            return Mix(Mix(secret ^ 0x85EBCA6Bu) ^ sequenceNumber);
        }

        /// <summary>
        /// A fresh random frame key.
        /// </summary>
        public uint NewFrameKey()
        {
            byte[] bytes = new byte[4];
            lock (_random)
            {
                _random.GetBytes(bytes);
            }

            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// A fresh 512 byte challenge for a legacy connection; it replaces the previous one.
        /// </summary>
        public byte[] NewChallenge()
        {
            byte[] challenge = new byte[512];
            lock (_random)
            {
                _random.GetBytes(challenge);
                _challenge = challenge;
            }

            return (byte[])challenge.Clone();
        }

        /// <summary>
        /// True when response answers the last challenge: a device without password repeats the
        /// challenge it was given.
        /// </summary>
        public bool IsChallengeAnswered(byte[] response)
        {
            byte[] challenge;
            lock (_random)
            {
                challenge = _challenge;
            }

            return challenge != null && response != null && response.AsSpan().SequenceEqual(challenge);
        }

        /// <summary>
        /// Scrambles src into dst with the key stream of key; applying it twice gives src back.
        /// </summary>
        public void EncryptFrame(byte[] src, byte[] dst, uint key)
        {
            uint state = key == 0 ? 0x2545F491u : key;
            int count = Math.Min(src.Length, dst.Length);
            for (int i = 0; i < count; i++)
            {
                // xorshift32
                state ^= state << 13;
                state ^= state >> 17;
                state ^= state << 5;
                dst[i] = (byte)(src[i] ^ (byte)state);
            }
        }

        /// <summary>
        /// Newer frame routine: scrambles src into dst with a key stream that also depends on the
        /// position; applying it twice gives src back.
        /// </summary>
        public void EncryptFrameNew(byte[] src, byte[] dst, uint key)
        {
            int count = Math.Min(src.Length, dst.Length);
            for (int i = 0; i < count; i += 4)
            {
                uint block = Mix(key ^ (uint)i);
                for (int b = 0; b < 4 && i + b < count; b++)
                {
                    dst[i + b] = (byte)(src[i + b] ^ (byte)(block >> (8 * b)));
                }
            }
        }

        private static uint Mix(uint value)
        {
            value ^= value >> 16;
            value *= 0x7FEB352Du;
            value ^= value >> 15;
            value *= 0x846CA68Bu;
            value ^= value >> 16;
            return value;
        }
    }
}
