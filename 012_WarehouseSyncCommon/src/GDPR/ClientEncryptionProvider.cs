/*
 * Encrypts and decrypts partner and user data fields as they are serialized and deserialized,
 * driven by a list of per-field settings. The constructor expands each configured field to its
 * related File, Previous and Formatted columns and builds one lookup of them all. It then splits
 * that lookup into partner, partner property, user and user property lookups using the static
 * column sets. Each public handler picks one lookup and forwards to a shared private pair that
 * only touches non-null values of fields in that lookup. Encrypted text is a two-character prefix
 * followed by Base64, and both directions use it to skip values already in their target form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Sync.Common.GDPR
{
	public class ClientEncryptionProvider
	{
		/// <summary>
		/// One AES instance is shared by every provider. Each use sets its IV and Key and creates a
		/// transform while holding a lock on this instance.
		/// </summary>
		private static readonly Aes aes = Aes.Create();

		/// <summary>
		/// Partner columns the partner handlers may encrypt. A column is handled only if it also
		/// ends up among the constructor's expanded settings.
		/// </summary>
		public static HashSet<DataField> PartnerEncryptedColumns { get; } = new HashSet<DataField>
		{
			DataField.PartnerName1,
			DataField.PartnerName1File,
			DataField.PartnerName2,
			DataField.PartnerName2File,
			DataField.PartnerEmail,
			DataField.PartnerPhoneNumber,
			DataField.PartnerAddress1,
			DataField.PartnerAddress1File,
			DataField.PartnerAddress2,
			DataField.PartnerAddress2File,
			DataField.PartnerComment,
			DataField.PartnerAccount,
			DataField.PartnerAccountFile,
			DataField.PartnerRouting,
			DataField.PartnerRoutingFile,
			DataField.PreviousPartnerName1,
			DataField.PreviousPartnerName1File,
			DataField.PreviousPartnerName2,
			DataField.PreviousPartnerName2File,
			DataField.PreviousPartnerEmail,
			DataField.PreviousPartnerPhoneNumber,
			DataField.PreviousPartnerAddress1,
			DataField.PreviousPartnerAddress1File,
			DataField.PreviousPartnerAddress2,
			DataField.PreviousPartnerAddress2File,
			DataField.PreviousPartnerComment,
			DataField.PreviousPartnerAccount,
			DataField.PreviousPartnerAccountFile,
			DataField.PreviousPartnerRouting,
			DataField.PreviousPartnerRoutingFile,
			DataField.PartnerName1Formatted,
			DataField.PartnerName1FormattedFile,
			DataField.PartnerName2Formatted,
			DataField.PartnerName2FormattedFile,
			DataField.PartnerEmailFormatted,
			DataField.PartnerPhoneNumberFormatted,
			DataField.PartnerAddress1Formatted,
			DataField.PartnerAddress1FormattedFile,
			DataField.PartnerAddress2Formatted,
			DataField.PartnerAddress2FormattedFile,
			DataField.PartnerCommentFormatted,
			DataField.PartnerAccountFormatted,
			DataField.PartnerAccountFormattedFile,
			DataField.PartnerRoutingFormatted,
			DataField.PartnerRoutingFormattedFile,
			DataField.PreviousPartnerName1Formatted,
			DataField.PreviousPartnerName1FormattedFile,
			DataField.PreviousPartnerName2Formatted,
			DataField.PreviousPartnerName2FormattedFile,
			DataField.PreviousPartnerEmailFormatted,
			DataField.PreviousPartnerPhoneNumberFormatted,
			DataField.PreviousPartnerAddress1Formatted,
			DataField.PreviousPartnerAddress1FormattedFile,
			DataField.PreviousPartnerAddress2Formatted,
			DataField.PreviousPartnerAddress2FormattedFile,
			DataField.PreviousPartnerCommentFormatted,
			DataField.PreviousPartnerAccountFormatted,
			DataField.PreviousPartnerAccountFormattedFile,
			DataField.PreviousPartnerRoutingFormatted,
			DataField.PreviousPartnerRoutingFormattedFile,
		};

		public static HashSet<DataField> PartnerPropertyEncryptedColumns { get; } = new HashSet<DataField>
		{
			DataField.PartnerPropertyValue
		};

		public static HashSet<DataField> UserEncryptedColumns { get; } = new HashSet<DataField>
		{
			DataField.UserName,
			DataField.UserNameFile,
			DataField.PreviousUserName,
			DataField.PreviousUserNameFile,
			DataField.UserNameFormatted,
			DataField.UserNameFormattedFile
		};

		public static HashSet<DataField> UserPropertyEncryptedColumns { get; } = new HashSet<DataField>
		{
			DataField.UserPropertyValue
		};

		/// <summary>
		/// Every column from the four sets above, except the Name1 and user name families. Those
		/// columns are encrypted but still left out of this set.
		/// </summary>
		public static HashSet<DataField> AllSensitiveInformationColumns { get; } = new HashSet<DataField>(
			PartnerEncryptedColumns
				.Union(PartnerPropertyEncryptedColumns)
				.Union(UserEncryptedColumns)
				.Union(UserPropertyEncryptedColumns)
				.Except(new DataField[]
				{
					DataField.PartnerName1,
					DataField.PartnerName1File,
					DataField.PreviousPartnerName1,
					DataField.PreviousPartnerName1File,
					DataField.PartnerName1Formatted,
					DataField.PartnerName1FormattedFile,
					DataField.PreviousPartnerName1Formatted,
					DataField.PreviousPartnerName1FormattedFile,
					DataField.UserName,
					DataField.UserNameFile,
					DataField.PreviousUserName,
					DataField.PreviousUserNameFile,
					DataField.UserNameFormatted,
					DataField.UserNameFormattedFile,
				}));

		/// <summary>
		/// All configured fields after expansion, keyed by DbField. The four lookups below are
		/// subsets of this one, filtered by the static column sets.
		/// </summary>
		private readonly Dictionary<DbField, FieldSettingsDescription> generic;
		private readonly Dictionary<DbField, FieldSettingsDescription> partner;
		private readonly Dictionary<DbField, FieldSettingsDescription> partnerProperty;
		private readonly Dictionary<DbField, FieldSettingsDescription> user;
		private readonly Dictionary<DbField, FieldSettingsDescription> userProperty;

		public ClientEncryptionProvider(IEnumerable<FieldSettingsDescription> fieldSettings)
		{
			// A primary field such as PartnerName1 becomes a copy for itself plus copies for its
			// File, Previous and Formatted variants, all sharing one algorithm, IV and Key. Any
			// other field passes through as a single entry. ToDictionary throws if two settings
			// expand to the same field, for example settings for both PartnerName1 and
			// PartnerName1File.
			this.generic = fieldSettings.SelectMany(a =>
			{
				switch (a.Field.StrongField)
				{
					case DataField.PartnerName1:
						return a.Replicate(
							DataField.PartnerName1File,
							DataField.PreviousPartnerName1,
							DataField.PreviousPartnerName1File,
							DataField.PartnerName1Formatted,
							DataField.PartnerName1FormattedFile,
							DataField.PreviousPartnerName1Formatted,
							DataField.PreviousPartnerName1FormattedFile);
					case DataField.PartnerName2:
						return a.Replicate(
							DataField.PartnerName2File,
							DataField.PreviousPartnerName2,
							DataField.PreviousPartnerName2File,
							DataField.PartnerName2Formatted,
							DataField.PartnerName2FormattedFile,
							DataField.PreviousPartnerName2Formatted,
							DataField.PreviousPartnerName2FormattedFile);
					// Email, phone and comment have no File variants. Example: one PartnerEmail
					// setting becomes four entries, PartnerEmail, PreviousPartnerEmail,
					// PartnerEmailFormatted and PreviousPartnerEmailFormatted.
					case DataField.PartnerEmail:
						return a.Replicate(
							DataField.PreviousPartnerEmail,
							DataField.PartnerEmailFormatted,
							DataField.PreviousPartnerEmailFormatted);
					case DataField.PartnerPhoneNumber:
						return a.Replicate(
							DataField.PreviousPartnerPhoneNumber,
							DataField.PartnerPhoneNumberFormatted,
							DataField.PreviousPartnerPhoneNumberFormatted);
					case DataField.PartnerAddress1:
						return a.Replicate(
							DataField.PartnerAddress1File,
							DataField.PreviousPartnerAddress1,
							DataField.PreviousPartnerAddress1File,
							DataField.PartnerAddress1Formatted,
							DataField.PartnerAddress1FormattedFile,
							DataField.PreviousPartnerAddress1Formatted,
							DataField.PreviousPartnerAddress1FormattedFile);
					case DataField.PartnerAddress2:
						return a.Replicate(
							DataField.PartnerAddress2File,
							DataField.PreviousPartnerAddress2,
							DataField.PreviousPartnerAddress2File,
							DataField.PartnerAddress2Formatted,
							DataField.PartnerAddress2FormattedFile,
							DataField.PreviousPartnerAddress2Formatted,
							DataField.PreviousPartnerAddress2FormattedFile);
					case DataField.PartnerComment:
						return a.Replicate(
							DataField.PreviousPartnerComment,
							DataField.PartnerCommentFormatted,
							DataField.PreviousPartnerCommentFormatted);
					case DataField.PartnerAccount:
						return a.Replicate(
							DataField.PartnerAccountFile,
							DataField.PreviousPartnerAccount,
							DataField.PreviousPartnerAccountFile,
							DataField.PartnerAccountFormatted,
							DataField.PartnerAccountFormattedFile,
							DataField.PreviousPartnerAccountFormatted,
							DataField.PreviousPartnerAccountFormattedFile);
					case DataField.PartnerRouting:
						return a.Replicate(
							DataField.PartnerRoutingFile,
							DataField.PreviousPartnerRouting,
							DataField.PreviousPartnerRoutingFile,
							DataField.PartnerRoutingFormatted,
							DataField.PartnerRoutingFormattedFile,
							DataField.PreviousPartnerRoutingFormatted,
							DataField.PreviousPartnerRoutingFormattedFile);
					// User name yields six entries in total. No PreviousUserNameFormatted variant
					// is produced.
					case DataField.UserName:
						return a.Replicate(
							DataField.UserNameFile,
							DataField.PreviousUserName,
							DataField.PreviousUserNameFile,
							DataField.UserNameFormatted,
							DataField.UserNameFormattedFile);
					default:
						return new FieldSettingsDescription[] { a };
				}
			})
				.ToDictionary(
				a => a.Field,
				a => a)
			;

			// Filtering is by StrongField. A configured field that is in none of the static sets
			// stays only in generic, so only the generic handlers process it.
			this.partner = this.generic
				.Where(a => ClientEncryptionProvider.PartnerEncryptedColumns.Contains(a.Key.StrongField))
				.ToDictionary(a => a.Key, a => a.Value);

			this.partnerProperty = this.generic
				.Where(a => ClientEncryptionProvider.PartnerPropertyEncryptedColumns.Contains(a.Key.StrongField))
				.ToDictionary(a => a.Key, a => a.Value);

			this.user = this.generic
				.Where(a => ClientEncryptionProvider.UserEncryptedColumns.Contains(a.Key.StrongField))
				.ToDictionary(a => a.Key, a => a.Value);

			this.userProperty = this.generic
				.Where(a => ClientEncryptionProvider.UserPropertyEncryptedColumns.Contains(a.Key.StrongField))
				.ToDictionary(a => a.Key, a => a.Value);
		}

		/// <summary>
		/// Each flag is true when the matching lookup has at least one entry after expansion and
		/// filtering.
		/// </summary>
		public bool HasSettings => generic.Count > 0;
		public bool HasPartnerSettings => partner.Count > 0;
		public bool HasPartnerPropertySettings => partnerProperty.Count > 0;
		public bool HasUserSettings => user.Count > 0;
		public bool HasUserPropertySettings => userProperty.Count > 0;

		public void OnGenericPropertyDeserialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertyDeserialized(this.generic, eventArgs);
		}

		public void OnGenericPropertySerialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertySerialized(this.generic, eventArgs);
		}

		/// <summary>
		/// Value is set to a bool rather than a field value. It is true for every field in generic
		/// and false for all others.
		/// </summary>
		public void OnGenericPropertyCheckingIsModified(DbFieldEventArgs eventArgs)
		{
			eventArgs.Value = this.generic.ContainsKey(eventArgs.Field);
		}

		public void PartnerOnPropertyDeserialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertyDeserialized(this.partner, eventArgs);
		}

		public void PartnerOnPropertySerialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertySerialized(this.partner, eventArgs);
		}

		public void PartnerPropertyOnPropertyDeserialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertyDeserialized(this.partnerProperty, eventArgs);
		}

		public void PartnerPropertyOnPropertySerialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertySerialized(this.partnerProperty, eventArgs);
		}

		public void UserOnPropertyDeserialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertyDeserialized(this.user, eventArgs);
		}

		public void UserOnPropertySerialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertySerialized(this.user, eventArgs);
		}

		public void UserPropertyOnPropertyDeserialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertyDeserialized(this.userProperty, eventArgs);
		}

		public void UserPropertyOnPropertySerialized(DbFieldEventArgs eventArgs)
		{
			this.OnPropertySerialized(this.userProperty, eventArgs);
		}

		/// <summary>
		/// Decrypts only when the field has settings in the given lookup and the value is non-null.
		/// The value goes through ToString and is replaced by a string.
		/// </summary>
		private void OnPropertyDeserialized(Dictionary<DbField, FieldSettingsDescription> settings, DbFieldEventArgs eventArgs)
		{
			if (
				settings.TryGetValue(eventArgs.Field, out var settingsDescription) &&
				eventArgs.Value != null
			)
			{
				eventArgs.Value = this.Decrypt(settingsDescription, eventArgs.Value.ToString());
			}
		}

		/// <summary>
		/// Mirrors the deserialize path and also passes MaxLength, so Encrypt can shorten the
		/// stored text to fit.
		/// </summary>
		private void OnPropertySerialized(Dictionary<DbField, FieldSettingsDescription> settings, DbFieldEventArgs eventArgs)
		{
			if (
				settings.TryGetValue(eventArgs.Field, out var settingsDescription) &&
				eventArgs.Value != null
			)
			{
				eventArgs.Value = this.Encrypt(settingsDescription, eventArgs.Value.ToString(), eventArgs.MaxLength);
			}
		}

		/// <summary>
		/// Returns the prefixed Base64 ciphertext of text. Text comes back unchanged when it is
		/// blank, when it is already prefixed Base64, or when the algorithm is not "AES".
		/// </summary>
		private string Encrypt(FieldSettingsDescription settings, string text, int? maxLength)
		{
			if (string.IsNullOrWhiteSpace(text))
				return text;
			// Skipping values that are already prefixed Base64 keeps a value serialized twice from
			// being encrypted twice.
			if (text.StartsWith("\xA0#") && text.Substring(2).IsBase64())
				return text;

			string result;

			// Each pass encrypts the current text. If the prefixed result is longer than
			// maxLength, the last plaintext character is dropped and the loop runs again. Example:
			// with maxLength 30 and a 46-character result, characters are removed one per pass
			// until the output is 30 characters or fewer. Once text is empty, the result is
			// accepted whatever its length. Without maxLength the first pass is always kept.
			while (true)
			{
				ICryptoTransform encrypt;

				if (settings.Algorithm == "AES")
				{
					// Assigning IV and Key and creating the encryptor all happen under one lock.
					// This stops another caller from changing the shared instance's key between
					// those steps.
					lock (ClientEncryptionProvider.aes)
					{
						ClientEncryptionProvider.aes.IV = settings.IV;
						ClientEncryptionProvider.aes.Key = settings.Key;
						encrypt = ClientEncryptionProvider.aes.CreateEncryptor();
					}
				}
				else
				{
					// With any algorithm other than "AES", the value is stored as plain text.
					result = text;
					break;
				}

				byte[] encrypted = Encryption.EncryptArray(Encoding.UTF8.GetBytes(text), encrypt);

				// This prefix is the same literal as
				// FieldSettingsDescription.ENCRYPTED_VALUE_PREFIX. Decrypt and the early return
				// above rely on it to recognize ciphertext.
				string withPrefix = "\xA0#" + Convert.ToBase64String(encrypted);
				if (!maxLength.HasValue || withPrefix.Length <= maxLength.Value || text.Length <= 0)
				{
					result = withPrefix;
					break;
				}

				text = text.Substring(0, text.Length - 1);
			}

			return result;
		}

		/// <summary>
		/// Reverses Encrypt. Values that lack the prefix, or whose remainder is not Base64, are
		/// returned as they are, so unencrypted values pass through.
		/// </summary>
		private string Decrypt(FieldSettingsDescription settings, string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return text;
			if (!text.StartsWith("\xA0#") || !text.Substring(2).IsBase64())
				return text;

			string result;

			try
			{
				ICryptoTransform decrypt;

				if (settings.Algorithm == "AES")
				{
					lock (ClientEncryptionProvider.aes)
					{
						ClientEncryptionProvider.aes.IV = settings.IV;
						ClientEncryptionProvider.aes.Key = settings.Key;
						decrypt = ClientEncryptionProvider.aes.CreateDecryptor();
					}
				}
				else
				{
					return text;
				}

				byte[] decrypted = Encryption.DecryptArray(Convert.FromBase64String(text.Substring(2)), decrypt, false);
				result = Encoding.UTF8.GetString(decrypted);
			}
			catch (Exception)
			{
				// Any failure, such as a mismatched key or corrupt ciphertext, returns the stored
				// text instead of throwing.
				result = text;
			}

			return result;
		}
	}
}
