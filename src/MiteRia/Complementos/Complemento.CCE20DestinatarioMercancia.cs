/*
 * Builds the recipient and merchandise lists of the CCE20 foreign-trade complement held in
 * ForeignTrade, checking every argument before anything is stored. Each add method throws if
 * ForeignTrade is null and checks its inputs in a fixed order using AddressValidation and the
 * catalog validator. It then grows the target array by one, fills the new last slot and writes the
 * array back to ForeignTrade. CCE20_addDestinatario appends a recipient and then calls
 * CCE20_addDestinatarioDomicilio with the new index to attach its first address, and more
 * addresses can be added later through that same index. Optional strings that are empty are stored
 * as null.
 */
using App.Documents;
using MiteRia.DAL;

namespace MiteRia.Complementos
{
	public sealed partial class Complemento
	{
		/// <summary>
		/// Returns the zero-based index of the new recipient in ForeignTrade.Destinatario: 0 on the
		/// first call, or 2 when two recipients already exist. The nested ifs check the
		/// registration number, then the name, then the four required address fields, so failures
		/// surface in that order through the throws at the end of each branch.
		/// </summary>
		public int CCE20_addDestinatario(string pNumRegIdTrib, string pNombre, string pDomCalle, string pDomNumExt, string pDomNumInt, string pDomColonia, string pDomLocalidad, string pDomReferencia, string pDomMunicipio, string pDomEstado, string pDomPais, string pDomCP)
		{
			if (ForeignTrade == null)
			{
				throw new System.Exception(string.Format(StringResources.GetString(40651), ""));
			}
			int indiceDestinatario = -1;
			// A registration number is optional, but a given one must be 6 to 40 characters long.
			// For example, 'ABC12' has 5 characters, fails here and throws the message at the
			// bottom of the method.
			if (string.IsNullOrEmpty(pNumRegIdTrib) || (pNumRegIdTrib.Length >= 6 && pNumRegIdTrib.Length <= 40))
			{
				if (string.IsNullOrEmpty(pNombre) || AddressValidation.IsValidName(pNombre))
				{
					// Street, state, country and postal code are all required. If any of them is
					// empty, the generic message after this block is thrown before the field-level
					// checks run.
					if (!string.IsNullOrEmpty(pDomCalle) && !string.IsNullOrEmpty(pDomEstado) && !string.IsNullOrEmpty(pDomPais) && !string.IsNullOrEmpty(pDomCP))
					{
						if (!AddressValidation.IsValidStreet(pDomCalle))
						{
							throw new System.Exception(string.Format(StringResources.GetString(44057), pDomCalle));
						}
						if (!string.IsNullOrEmpty(pDomNumExt) && !AddressValidation.IsValidNumber(pDomNumExt))
						{
							throw new System.Exception(string.Format(StringResources.GetString(44259), pDomNumExt));
						}
						if (!string.IsNullOrEmpty(pDomNumInt) && !AddressValidation.IsValidNumber(pDomNumInt))
						{
							throw new System.Exception(string.Format(StringResources.GetString(44479), pDomNumInt));
						}
						if (!string.IsNullOrEmpty(pDomColonia) && !AddressValidation.IsValidText(pDomColonia))
						{
							throw new System.Exception(string.Format(StringResources.GetString(44699), pDomColonia));
						}
						if (!string.IsNullOrEmpty(pDomLocalidad) && !AddressValidation.IsValidText(pDomLocalidad))
						{
							throw new System.Exception(string.Format(StringResources.GetString(44905), pDomLocalidad));
						}
						if (!string.IsNullOrEmpty(pDomReferencia) && !AddressValidation.IsValidReference(pDomReferencia))
						{
							throw new System.Exception(string.Format(StringResources.GetString(45115), pDomReferencia));
						}
						if (!string.IsNullOrEmpty(pDomMunicipio) && !AddressValidation.IsValidText(pDomMunicipio))
						{
							throw new System.Exception(string.Format(StringResources.GetString(45327), pDomMunicipio));
						}
						if (!AddressValidation.IsValidState(pDomEstado))
						{
							throw new System.Exception(string.Format(StringResources.GetString(45537), pDomEstado));
						}
						// The country must be a key in the c_Pais catalog. Unlike the format
						// failures, this one raises ArgumentException, with a parameter name taken
						// from the resources.
						if (!catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, pDomPais))
						{
							throw new System.ArgumentException(string.Format(StringResources.GetString(10875), pDomPais), StringResources.GetString(30636));
						}
						// pDomCP is already known to be non-empty here, so only the 12-character
						// upper bound can fail.
						if (pDomCP.Length < 1 || pDomCP.Length > 12)
						{
							throw new System.Exception(string.Format(StringResources.GetString(45741), pDomCP));
						}
						// Array.Resize allocates an array one slot longer, or of length 1 when
						// none exists yet, and copies the existing recipients into it. The new
						// recipient therefore always lands at Length - 1.
						MiteRia.Complementos.CCE20.ComercioExteriorDestinatario[] destinatario = ForeignTrade.Destinatario;
						if (destinatario == null)
						{
							System.Array.Resize(ref destinatario, 1);
						}
						else
						{
							System.Array.Resize(ref destinatario, destinatario.Length + 1);
						}
						indiceDestinatario = destinatario.Length - 1;
						// An empty name or registration number is stored as null, so unset values
						// stay absent rather than empty.
						destinatario[indiceDestinatario] = new MiteRia.Complementos.CCE20.ComercioExteriorDestinatario
						{
							Nombre = (string.IsNullOrEmpty(pNombre) ? null : pNombre),
							NumRegIdTrib = (string.IsNullOrEmpty(pNumRegIdTrib) ? null : pNumRegIdTrib)
						};
						// The grown array must be written back before the address call.
						// CCE20_addDestinatarioDomicilio reads the recipient from
						// ForeignTrade.Destinatario by index and would reject an index that is not
						// there yet.
						ForeignTrade.Destinatario = destinatario;
						CCE20_addDestinatarioDomicilio(indiceDestinatario, pDomCalle, pDomNumExt, pDomNumInt, pDomColonia, pDomLocalidad, pDomReferencia, pDomMunicipio, pDomEstado, pDomPais, pDomCP);
						return indiceDestinatario;
					}
					throw new System.Exception(StringResources.GetString(43859));
				}
				throw new System.Exception(string.Format(StringResources.GetString(43675), pNombre));
			}
			throw new System.Exception(string.Format(StringResources.GetString(43479), pNumRegIdTrib));
		}

		/// <summary>
		/// Appends one more address to the recipient at pIndexDestinatario. It repeats the same
		/// field checks as CCE20_addDestinatario, so it can also be called on its own for an
		/// existing recipient.
		/// </summary>
		public void CCE20_addDestinatarioDomicilio(int pIndexDestinatario, string pDomCalle, string pDomNumExt, string pDomNumInt, string pDomColonia, string pDomLocalidad, string pDomReferencia, string pDomMunicipio, string pDomEstado, string pDomPais, string pDomCP)
		{
			if (ForeignTrade == null)
			{
				throw new System.Exception(string.Format(StringResources.GetString(40651), ""));
			}
			MiteRia.Complementos.CCE20.ComercioExteriorDestinatario[] destinatario = ForeignTrade.Destinatario;
			// The index must point at an existing, non-null recipient. With two recipients, only 0
			// and 1 pass; -1 or 2 throw the message formatted with the index.
			if (destinatario != null && pIndexDestinatario >= 0 && pIndexDestinatario <= ForeignTrade.Destinatario.Length - 1 && ForeignTrade.Destinatario[pIndexDestinatario] != null)
			{
				if (!string.IsNullOrEmpty(pDomCalle) && !string.IsNullOrEmpty(pDomEstado) && !string.IsNullOrEmpty(pDomPais) && !string.IsNullOrEmpty(pDomCP))
				{
					if (!AddressValidation.IsValidStreet(pDomCalle))
					{
						throw new System.Exception(string.Format(StringResources.GetString(44057), pDomCalle));
					}
					if (!string.IsNullOrEmpty(pDomNumExt) && !AddressValidation.IsValidNumber(pDomNumExt))
					{
						throw new System.Exception(string.Format(StringResources.GetString(44259), pDomNumExt));
					}
					if (!string.IsNullOrEmpty(pDomNumInt) && !AddressValidation.IsValidNumber(pDomNumInt))
					{
						throw new System.Exception(string.Format(StringResources.GetString(44479), pDomNumInt));
					}
					if (!string.IsNullOrEmpty(pDomColonia) && !AddressValidation.IsValidText(pDomColonia))
					{
						throw new System.Exception(string.Format(StringResources.GetString(44699), pDomColonia));
					}
					if (!string.IsNullOrEmpty(pDomLocalidad) && !AddressValidation.IsValidText(pDomLocalidad))
					{
						throw new System.Exception(string.Format(StringResources.GetString(44905), pDomLocalidad));
					}
					if (!string.IsNullOrEmpty(pDomReferencia) && !AddressValidation.IsValidReference(pDomReferencia))
					{
						throw new System.Exception(string.Format(StringResources.GetString(45115), pDomReferencia));
					}
					if (!string.IsNullOrEmpty(pDomMunicipio) && !AddressValidation.IsValidText(pDomMunicipio))
					{
						throw new System.Exception(string.Format(StringResources.GetString(45327), pDomMunicipio));
					}
					if (!AddressValidation.IsValidState(pDomEstado))
					{
						throw new System.Exception(string.Format(StringResources.GetString(45537), pDomEstado));
					}
					if (!catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, pDomPais))
					{
						throw new System.ArgumentException(string.Format(StringResources.GetString(10875), pDomPais), StringResources.GetString(30636));
					}
					// The postal code length check (1 to 12 characters) is the last one, and the
					// address is built only after it passes.
					if (pDomCP.Length >= 1 && pDomCP.Length <= 12)
					{
						MiteRia.Complementos.CCE20.ComercioExteriorDestinatarioDomicilio[] domicilio = ForeignTrade.Destinatario[pIndexDestinatario].Domicilio;
						if (domicilio == null)
						{
							System.Array.Resize(ref domicilio, 1);
						}
						else
						{
							System.Array.Resize(ref domicilio, domicilio.Length + 1);
						}
						// As with the recipient list, the address array is re-created one slot
						// longer. The new address goes into the last slot, and the array is then
						// assigned back to the recipient.
						int indiceDomicilio = domicilio.Length - 1;
						MiteRia.Complementos.CCE20.ComercioExteriorDestinatarioDomicilio address = new MiteRia.Complementos.CCE20.ComercioExteriorDestinatarioDomicilio();
						address.Calle = pDomCalle;
						address.NumeroExterior = (string.IsNullOrEmpty(pDomNumExt) ? null : pDomNumExt);
						address.NumeroInterior = (string.IsNullOrEmpty(pDomNumInt) ? null : pDomNumInt);
						address.Colonia = (string.IsNullOrEmpty(pDomColonia) ? null : pDomColonia);
						address.Localidad = (string.IsNullOrEmpty(pDomLocalidad) ? null : pDomLocalidad);
						address.Referencia = (string.IsNullOrEmpty(pDomReferencia) ? null : pDomReferencia);
						address.Municipio = (string.IsNullOrEmpty(pDomMunicipio) ? null : pDomMunicipio);
						// Required fields are copied as given, while the optional ones above were
						// turned from empty into null.
						address.Estado = pDomEstado;
						address.Pais = pDomPais;
						address.CodigoPostal = pDomCP;
						domicilio[indiceDomicilio] = address;
						ForeignTrade.Destinatario[pIndexDestinatario].Domicilio = domicilio;
						return;
					}
					throw new System.Exception(string.Format(StringResources.GetString(45741), pDomCP));
				}
				throw new System.Exception(StringResources.GetString(43859));
			}
			throw new System.Exception(string.Format(StringResources.GetString(36118), pIndexDestinatario));
		}

		/// <summary>
		/// Appends one merchandise line to ForeignTrade.Mercancias and returns its zero-based
		/// index. Only pNoIdentificacion and pValorDolares are always checked. The tariff fraction,
		/// customs quantity, customs unit and customs unit value are each checked and stored only
		/// when supplied.
		/// </summary>
		public int CCE20_addMercancia(string pNoIdentificacion, string pFraccionAranc, decimal? pCantidadAduana, string pUnidadAduana, decimal? pValorUnitAduana, decimal pValorDolares)
		{
			if (ForeignTrade == null)
			{
				throw new System.Exception(string.Format(StringResources.GetString(40651), ""));
			}
			if (AddressValidation.IsValidIdentification(pNoIdentificacion))
			{
				// A given tariff fraction must exist in the c_FraccionArancelaria catalog,
				// otherwise an ArgumentException is thrown.
				if (!string.IsNullOrEmpty(pFraccionAranc) && !catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_FraccionArancelaria, pFraccionAranc))
				{
					throw new System.ArgumentException(string.Format(StringResources.GetString(10875), pFraccionAranc), StringResources.GetString(36330));
				}
				if (pCantidadAduana.HasValue)
				{
					decimal cantidadAduana = pCantidadAduana.Value;
					// new decimal(1, 0, 0, false, 3) is 0.001, so a quantity of 0.0005 or 0 is
					// rejected while 0.001 passes.
					if (cantidadAduana < new decimal(1, 0, 0, false, 3))
					{
						throw new System.Exception(string.Format(StringResources.GetString(36359), cantidadAduana));
					}
					// The format check runs on cantidadAduana.ToString(), which formats with the current
					// culture.
					if (!AddressValidation.IsValidQuantity(cantidadAduana.ToString()))
					{
						throw new System.Exception(string.Format(StringResources.GetString(36484), cantidadAduana));
					}
				}
				if (!string.IsNullOrEmpty(pUnidadAduana) && !catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_UnidadAduana, pUnidadAduana))
				{
					throw new System.ArgumentException(string.Format(StringResources.GetString(10875), pUnidadAduana), StringResources.GetString(36593));
				}
				if (pValorUnitAduana.HasValue)
				{
					decimal valorUnitarioAduana = pValorUnitAduana.Value;
					// new decimal(0, 0, 0, false, 6) equals zero, so only negative unit values are
					// rejected here and zero is allowed.
					if (valorUnitarioAduana < new decimal(0, 0, 0, false, 6))
					{
						throw new System.Exception(string.Format(StringResources.GetString(36620), valorUnitarioAduana));
					}
					if (!AddressValidation.IsValidUnitValue(valorUnitarioAduana.ToString()))
					{
						throw new System.Exception(string.Format(StringResources.GetString(36756), valorUnitarioAduana));
					}
				}
				// The dollar value has the same zero lower bound. Unlike the other amounts, it is
				// not nullable and is always checked.
				if (pValorDolares < new decimal(0, 0, 0, false, 4))
				{
					throw new System.Exception(string.Format(StringResources.GetString(36875), pValorDolares));
				}
				if (!AddressValidation.IsValidDollarValue(pValorDolares.ToString()))
				{
					throw new System.Exception(string.Format(StringResources.GetString(36996), pValorDolares));
				}
				// Grows the merchandise array by one slot in the same way as the recipient list,
				// so the new entry's index equals the old length.
				MiteRia.Complementos.CCE20.ComercioExteriorMercancia[] mercancias = ForeignTrade.Mercancias;
				if (mercancias == null)
				{
					System.Array.Resize(ref mercancias, 1);
				}
				else
				{
					System.Array.Resize(ref mercancias, mercancias.Length + 1);
				}
				int indiceMercancia = mercancias.Length - 1;
				mercancias[indiceMercancia] = new MiteRia.Complementos.CCE20.ComercioExteriorMercancia();
				mercancias[indiceMercancia].NoIdentificacion = pNoIdentificacion;
				if (!string.IsNullOrEmpty(pFraccionAranc))
				{
					// Each optional value is paired with its Specified flag, which is set only
					// when the caller supplied that value. When a value is absent, both the flag
					// and the field keep their defaults.
					mercancias[indiceMercancia].FraccionArancelariaSpecified = true;
					mercancias[indiceMercancia].FraccionArancelaria = pFraccionAranc;
				}
				if (pCantidadAduana.HasValue)
				{
					mercancias[indiceMercancia].CantidadAduanaSpecified = true;
					mercancias[indiceMercancia].CantidadAduana = pCantidadAduana.Value;
				}
				if (!string.IsNullOrEmpty(pUnidadAduana))
				{
					mercancias[indiceMercancia].UnidadAduanaSpecified = true;
					mercancias[indiceMercancia].UnidadAduana = pUnidadAduana;
				}
				if (pValorUnitAduana.HasValue)
				{
					mercancias[indiceMercancia].ValorUnitarioAduanaSpecified = true;
					mercancias[indiceMercancia].ValorUnitarioAduana = pValorUnitAduana.Value;
				}
				mercancias[indiceMercancia].ValorDolares = pValorDolares;
				ForeignTrade.Mercancias = mercancias;
				return indiceMercancia;
			}
			// Reached when the identification number fails its format check, before any other
			// argument is examined.
			throw new System.Exception(string.Format(StringResources.GetString(36217), pNoIdentificacion));
		}
	}
}
