namespace Add.Localization.Interfaces
{
    /// <summary>
    /// Interface che espone la funzionalità di traduzione.
    /// 
    /// Prefisso per la traduzione di una proprietà:
    /// 
    /// DISPLAY_NAME_DIVISIONE
    /// DISPLAY_NAME_CODICE_CLIENTE
    /// 
    /// 
    /// DISPLAY_NAME_XX si riferiscono alla proprietà DisplayName nel contesto
    /// della validazione DataAnnotations.
    /// 
    /// (es. [DataAnnotation.DisplayName(Name = "Divisione")]
    /// 
    /// </summary>
    public interface ITranslator
    {
        /// <summary>
        /// Traduce la stringa/chiave in input.
        /// </summary>
        /// <param name="stringToTraslate">Chiave da tradurre</param>
        /// <returns>Stringa tradotta</returns>
        string Translate(string stringToTraslate);

        /// <summary>
        /// Traduce la stringa/chiave in input.
        /// </summary>
        /// <param name="stringToTraslate">Chiave da tradurre</param>
        /// <param name="defaultValue">Valore di default, viene usato quando la chiave
        /// passata in input non è stata trovata nell'archivio localizzato</param>
        string Translate(string stringToTraslate, string defaultValue);
    }
}
