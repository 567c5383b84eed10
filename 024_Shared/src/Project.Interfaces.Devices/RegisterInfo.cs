/*
 * Names one register object by logical name and class id, with a text description. Equality and
 * hashing use the logical name and class id but ignore the description, so the same register with
 * differing descriptions counts as one.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class RegisterInfo
    {
        /// <summary>
        /// Логическое имя объекта регистр.
        /// Пример: 0-0:15.8.0*255
        /// </summary>
        private string _registerLn;
        public string RegisterLn
        {
            get { return _registerLn; }
            set { _registerLn = value; }
        }

        /// <summary>
        /// Идентификатор класса объекта регистр.
        /// </summary>
        private ushort _registerClassId;
        public ushort RegisterClassId
        {
            get { return _registerClassId; }
            set { _registerClassId = value; }
        }

        /// <summary>
        /// Описание регистра по ТР (на получение),
        /// 2-й атрибут объекта типа регистр.
        /// Пример: 0.5795T4.А+. Давление (Кубатура). Часы
        /// </summary>
        private string _registerDescription;
        public string RegisterDescription
        {
            get { return _registerDescription; }
            set { _registerDescription = value; }
        }

        /// <summary>
        /// Leaves both strings null and the class id zero; the properties set them later.
        /// </summary>
        public RegisterInfo()
        {
        }

        public RegisterInfo(string registerLn,
                            ushort registerClassId,
                            string registerDescription)
        {
            _registerLn = registerLn;
            _registerClassId = registerClassId;
            _registerDescription = registerDescription;
        }

        /// <summary>
        /// Returns false for null or any other type. Two registers match only when both the class
        /// id and the logical name are equal, with names compared as strings by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is RegisterInfo))
                return false;
            var register = (RegisterInfo) obj;
            return register._registerClassId == _registerClassId &&
                   register._registerLn == _registerLn;
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the two fields Equals compares, so equal registers hash the same.
            // The logical name has to be set before this is called.
            return _registerClassId.GetHashCode() ^ _registerLn.GetHashCode();
        }
    }
}
