/*
 * Unite pairs a temperature unit code with a count of decimals, and Conversion turns a float from
 * one such unit into another.
 */
using Protocoles.Norneren;

namespace Campagnes
{
    public class Unite
    {
        #region "Propriétés"
        public Module.Unites Code { get; set; }
        public int NbDecimales { get; set; }
        #endregion

        #region "Constructeurs et destructeurs"
        /// <summary>
        /// Leaves Code at DEGRE_CELSIUS and NbDecimales at 0.
        /// </summary>
        public Unite()
        {
        }

        public Unite(Module.Unites code)
        {
            Code = code;
        }
        #endregion
    }

    /// <summary>
    /// Conversion d'une valeur d'une unité à une autre : °C et °F, F = C × 9/5 + 32.
    /// </summary>
    public class Conversion
    {
        #region "Variables"
        private readonly Unite _source;
        private readonly Unite _cible;
        #endregion

        #region "Constructeurs et destructeurs"
        public Conversion(Unite source, Unite cible)
        {
            _source = source;
            _cible = cible;
        }
        #endregion

        #region "Méthodes Publiques"
        /// <summary>
        /// Only the codes are compared, and NbDecimales plays no part. With just two units,
        /// differing codes mean the target is either Fahrenheit or Celsius. For example, 20 °C
        /// gives 20 × 9 / 5 + 32 = 68 °F, and 68 °F gives (68 − 32) × 5 / 9 = 20 °C.
        /// </summary>
        public float ConvertirValeur(float valeur)
        {
            if (_source.Code == _cible.Code)
            {
                return valeur;
            }
            if (_cible.Code == Module.Unites.DEGRE_FAHRENHEIT)
            {
                return valeur * 9f / 5f + 32f;
            }
            return (valeur - 32f) * 5f / 9f;
        }
        #endregion
    }
}
