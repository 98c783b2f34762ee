/*
 * Unit tests of the string extension methods. They cover a keyed encryption round trip, removing
 * Vietnamese marks, shortening text by words, the email check, and the MD5 hex format used for
 * device id file names.
 */
using System;
using System.Security.Cryptography;
using OnMeetingHelpers;
using Xunit;

namespace OnMeeting.Tests
{
    public class StringHelperTests
    {
        [Fact]
        public void Decrypt_GivesTheTextBackWithTheSameKey_AndThrowsWithAnother()
        {
            var encrypted = "Tiếng Việt".Encrypt("first key");

            Assert.Equal("Tiếng Việt", encrypted.Decrypt("first key"));
            // A wrong key must raise CryptographicException rather than return garbled text.
            Assert.Throws<CryptographicException>(() => encrypted.Decrypt("second key"));
        }

        [Fact]
        public void ReplaceVnCharacters_DropsTheMarks_AndReplacesD()
        {
            // Tone and vowel marks are dropped, and the separate letter đ becomes d.
            Assert.Equal("Tieng Viet dep", "Tiếng Việt đẹp".ReplaceVnCharacters());
        }

        [Fact]
        public void GetSubString_AddsDotsOnlyWhenWordsWereDropped()
        {
            // Keeping two of three words drops one, so "..." is added; keeping all three adds
            // nothing.
            Assert.Equal("one two...", "one two three".GetSubString(2));
            Assert.Equal("one two three", "one two three".GetSubString(3));
        }

        [Fact]
        public void IsEmail_AcceptsAnAddress_AndRejectsOthers()
        {
            Assert.True("first.last@example.com".IsEmail());
            Assert.False("first.last@".IsEmail());
            // A space in the local part is rejected even though the address has an @ and a domain.
            Assert.False("first last@example.com".IsEmail());
        }

        [Fact]
        public void HashMd5_IsLowercaseHex()
        {
            // 32 lowercase hex digits, not uppercase.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".HashMd5());
        }
    }
}
