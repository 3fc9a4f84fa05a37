/*
 * Wraps one evaluated value with its SSIS data type, precision, length, scale and code page, and
 * converts it on demand into the CLR types the evaluators need. The constructors chain into the
 * full one. When given Unknown, it infers the SSIS type from the value, and for string and binary
 * categories with no explicit length it sets Length from the text or bytes. ResultCategory groups
 * SSIS types into families. ToString, ToByteArray and the date methods branch on the SSIS type,
 * while the simple numeric conversions defer to Convert with the invariant culture. As an
 * IEvaluator it evaluates to itself, so a finished value can sit directly in an evaluator tree.
 */
using System;
using System.Globalization;
using System.Text;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.DataType.Ssis;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Equality and hashing look only at Value and ignore the SSIS type and the size metadata.
    /// </summary>
    public struct EvaluationResult : IEvaluator
    {
        /// <summary>
        /// Passes zero for precision, length, scale and code page. A zero length makes the full
        /// constructor derive Length from the value when the inferred type is in the String or
        /// Binary category; for example, "abc" inferred as a string type gets Length 3.
        /// </summary>
        public EvaluationResult(object value)
            : this(value, 0, 0, 0, 0) /* conform to ToString() length */
        {
        }

        /// <summary>
        /// Leaves the SSIS type as Unknown so the full constructor infers it from the value, length
        /// and scale.
        /// </summary>
        public EvaluationResult(object value, int precision, int length, int scale = 0, int codePage = 0)
            : this(value, SsisDataType.Unknown, precision, length, scale, codePage)
        {
        }

        /// <summary>
        /// Chaining to this() zeroes every auto-property first, which lets the struct constructor
        /// assign them one by one below.
        /// </summary>
        public EvaluationResult(object value, SsisDataType ssisDataType, int precision = 0, int length = 0, int scale = 0, int codePage = 0)
            : this()
        {
            // Nesting a result inside another is rejected because the outer ToString would fall
            // back to Value.ToString and turn the inner struct into text.
            if (value is EvaluationResult)
            {
                throw new ExpressionSyntaxException(
                    "EvaluationResult struct should not be initialized with an object of type EvaluationResult. This will lead to unexpected expression results as it will cast to a string. Try initializing with an EvaluationResult.Value value instead.",
                    "value");
            }

            this.Value = value;
            this.Precision = precision;
            this.Length = length;
            this.Scale = scale;
            this.CodePage = codePage;
            // Inference runs only after Length and Scale are assigned, because it reads them. A
            // type passed in explicitly is kept as given, with no check against the value.
            this.SsisDataType = ssisDataType == SsisDataType.Unknown ? SsisDataTypeConversion.ConvertToSsisDataType(value, false, Length, Scale) : ssisDataType;

            /* set default value (when initialized with value, length == 0) of string/byte[] to its length */
            if (this.Value != null && length == 0)
            {
                // ResultCategory throws NotSupportedException for any SSIS type not listed in its
                // switch, so constructing a non-null value with such a type fails here.
                switch (this.ResultCategory)
                {
                    case EvaluationResultDataTypeCategory.String:
                        // A string value comes back unchanged from ToString, so "hello" gives
                        // Length 5. Non-string values typed as strings use their Value.ToString
                        // form.
                        this.Length = this.ToString().Length;
                        break;
                    case EvaluationResultDataTypeCategory.Binary:
                        // For binary types, Length is the byte count; for example, an int value
                        // typed Binary yields 4 bytes through BitConverter.
                        this.Length = this.ToByteArray().Length;
                        break;
                }
            }
        }

        internal int CodePage { get; private set; }

        /// <summary>
        /// Either an explicit Null type or a missing value counts as null, so a typed result whose
        /// Value is null is still null.
        /// </summary>
        internal bool IsNull
        {
            get { return this.SsisDataType == SsisDataType.Null || this.Value == null; }
        }

        internal int Length { get; private set; }

        internal int Precision { get; private set; }

        /// <summary>
        /// Maps each SSIS type to its family, which the constructor uses for length defaults. Guid
        /// maps to None, and unlisted types, including Null, throw.
        /// </summary>
        internal EvaluationResultDataTypeCategory ResultCategory
        {
            get
            {
                switch (this.SsisDataType)
                {
                    case SsisDataType.Boolean:
                        return EvaluationResultDataTypeCategory.Boolean;
                    case SsisDataType.Date:
                    case SsisDataType.FileTime:
                    case SsisDataType.DbDate:
                    case SsisDataType.DateTime:
                    case SsisDataType.DateTimeOffset:
                    case SsisDataType.DateTime2:
                        return EvaluationResultDataTypeCategory.DateTime;
                    case SsisDataType.Time:
                    case SsisDataType.TimeOfDay:
                        return EvaluationResultDataTypeCategory.Time;
                    case SsisDataType.Guid:
                        return EvaluationResultDataTypeCategory.None;
                    case SsisDataType.Int16:
                    case SsisDataType.Int32:
                    case SsisDataType.SByte:
                    case SsisDataType.Byte:
                    case SsisDataType.UInt16:
                    case SsisDataType.UInt32:
                    case SsisDataType.Int64:
                    case SsisDataType.UInt64:
                        return EvaluationResultDataTypeCategory.Integer;
                    case SsisDataType.Single:
                    case SsisDataType.Double:
                        return EvaluationResultDataTypeCategory.Floating;
                    case SsisDataType.Currency:
                    case SsisDataType.Decimal:
                    case SsisDataType.Numeric:
                        return EvaluationResultDataTypeCategory.Fixed;
                    case SsisDataType.Binary:
                    case SsisDataType.Image:
                        return EvaluationResultDataTypeCategory.Binary;
                    case SsisDataType.AnsiString:
                    case SsisDataType.Unicode:
                    case SsisDataType.Text:
                    case SsisDataType.UnicodeText:
                        return EvaluationResultDataTypeCategory.String;
                    default:
                        throw new NotSupportedException(
                            string.Format(CultureInfo.InvariantCulture, "Ssis Data Type {0} is not supported",
                                          SsisDataType));
                }
            }
        }

        internal int Scale { get; private set; }

        public SsisDataType SsisDataType { get; private set; }

        public object Value { get; private set; }

        /// <summary>
        /// Both operators delegate to Equals, so they compare values only.
        /// </summary>
        public static bool operator ==(EvaluationResult left, EvaluationResult right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(EvaluationResult left, EvaluationResult right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Compares values only, so two results holding 5 with different SSIS types are equal. Each
        /// value uses its own Equals, which for byte arrays is reference identity.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            return ((EvaluationResult)obj).Value.Equals(Value);
        }

        /// <summary>
        /// Hashes Value alone, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public bool ToBoolean()
        {
            return Convert.ToBoolean(Value, CultureInfo.InvariantCulture);
        }

        public byte ToByte()
        {
            return Convert.ToByte(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A stored byte array is returned as the same instance, so changing the returned array
        /// changes Value. Primitives go through BitConverter, which follows machine byte order; for
        /// example, int 1 gives 01 00 00 00 on little-endian hardware. Strings are encoded only
        /// when typed AnsiString or Unicode.
        /// </summary>
        public byte[] ToByteArray()
        {
            if (Value is byte[])
            {
                return (byte[])Value;
            }

            if (Value is bool)
            {
                return BitConverter.GetBytes(ToBoolean());
            }

            if (Value is char)
            {
                return BitConverter.GetBytes(Convert.ToChar(Value, CultureInfo.InvariantCulture));
            }

            if (Value is double)
            {
                return BitConverter.GetBytes(ToDouble());
            }

            if (Value is byte)
            {
                return new[] { (byte)Value };
            }

            if (Value is short)
            {
                return BitConverter.GetBytes(ToInt16());
            }

            if (Value is int)
            {
                return BitConverter.GetBytes(ToInt32());
            }

            if (Value is long)
            {
                return BitConverter.GetBytes(ToInt64());
            }

            if (Value is float)
            {
                return BitConverter.GetBytes(ToSingle());
            }

            if (Value is ushort)
            {
                return BitConverter.GetBytes(ToUInt16());
            }

            if (Value is uint)
            {
                return BitConverter.GetBytes(ToUInt32());
            }

            if (Value is ulong)
            {
                return BitConverter.GetBytes(ToUInt64());
            }

            // Convert.ToByte throws OverflowException for negative sbyte values, so only values 0
            // to 127 convert.
            if (Value is sbyte)
            {
                return new[] { Convert.ToByte(Value, CultureInfo.InvariantCulture) };
            }

            if (this.SsisDataType == SsisDataType.AnsiString)
            {
                // Uses the code page stored on the result; the runtime must recognise that code
                // page, or GetEncoding throws.
                return Encoding.GetEncoding(CodePage).GetBytes(ToString());
            }

            if (this.SsisDataType == SsisDataType.Unicode)
            {
                // Unicode here means UTF-16 little-endian with no byte-order mark, two bytes per
                // character.
                return Encoding.Unicode.GetBytes(ToString());
            }

            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                "Conversion to byte[] is not supported for the expression of type {0}", this.SsisDataType));
        }

        /// <summary>
        /// Checks in order: a stored DateTime, a Date-typed OLE Automation number, a FileTime-typed
        /// UTC tick count, a DateTimeOffset (keeping its clock time and dropping the offset), a
        /// TimeSpan, whole numbers, and finally Convert for anything else.
        /// </summary>
        public DateTime ToDateTime()
        {
            if (Value is DateTime)
            {
                return (DateTime)Value;
            }

            if (SsisDataType == SsisDataType.Date)
            {
                return DateTime.FromOADate(ToDouble());
            }

            if (SsisDataType == SsisDataType.FileTime)
            {
                return DateTime.FromFileTimeUtc(ToInt64());
            }

            if (Value is DateTimeOffset)
            {
                return ((DateTimeOffset)Value).DateTime;
            }

            if (Value is TimeSpan)
            {
                var timeSpan = (TimeSpan)Value;

                // The result depends on when this runs: a 02:30 TimeSpan becomes 02:30 on the
                // current local date, and spans over a day roll into later dates.
                return new DateTime(DateTime.Now.Date.Ticks + timeSpan.Ticks);
            }

            if (Value is short || Value is int || Value is long)
            {
                // Whole numbers count days from 1900-01-01; for example, 2 gives 1900-01-03 and -1
                // gives 1899-12-31.
                return new DateTime(1900, 1, 1).AddDays(Convert.ToInt64(Value));
            }

            return Convert.ToDateTime(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// First parses text in the pattern that ToString writes for DateTimeOffset, treating a
        /// missing offset as UTC. If that fails, it falls back to ToDateTime's ticks at offset
        /// zero.
        /// </summary>
        public DateTimeOffset ToDateTimeOffset()
        {
            if (Value is DateTimeOffset)
            {
                return (DateTimeOffset)Value;
            }

            DateTimeOffset dateTimeOffset;

            // A DateTimeOffset-typed value must not go through ToString, because that branch of
            // ToString calls this method and would recurse without end.
            var text = SsisDataType == SsisDataType.DateTimeOffset ? Convert.ToString(Value, CultureInfo.InvariantCulture) : ToString();
            var success = DateTimeOffset.TryParseExact(text, "yyyy-MM-dd H:mm:ss.FFFFFFF zzz",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeUniversal,
                out dateTimeOffset);

            var offset = new TimeSpan(0, 0, 0, 0);

            return success ? dateTimeOffset : new DateTimeOffset(ToDateTime().Ticks, offset);
        }

        public decimal ToDecimal()
        {
            return Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
        }

        public double ToDouble()
        {
            return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Integers are taken as file time already. Other values go through ToDateTime and
        /// ToFileTimeUtc, which treats an unspecified kind as UTC.
        /// </summary>
        public long ToFileTime()
        {
            if (Value is long || Value is int)
            {
                return ToInt64();
            }

            return ToDateTime().ToFileTimeUtc();
        }

        /// <summary>
        /// A non-Guid value is parsed from its text by the Guid string constructor, which throws
        /// FormatException on text it cannot read.
        /// </summary>
        public Guid ToGuid()
        {
            if (Value is Guid)
            {
                return (Guid)Value;
            }

            return new Guid(Value.ToString());
        }

        public short ToInt16()
        {
            return Convert.ToInt16(Value, CultureInfo.InvariantCulture);
        }

        public int ToInt32()
        {
            return Convert.ToInt32(Value, CultureInfo.InvariantCulture);
        }

        public long ToInt64()
        {
            return Convert.ToInt64(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Floating values are taken as OLE Automation dates already; for example, 2.5 means noon
        /// on 1900-01-01.
        /// </summary>
        public double ToOleAutomationDateTime()
        {
            if (Value is double || Value is float)
            {
                return ToDouble();
            }

            return ToDateTime().ToOADate();
        }

        public sbyte ToSByte()
        {
            return Convert.ToSByte(Value, CultureInfo.InvariantCulture);
        }

        public float ToSingle()
        {
            return Convert.ToSingle(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A string value passes through unchanged whatever the SSIS type. Other values are
        /// formatted according to the SSIS type, with fixed invariant patterns for most date types.
        /// </summary>
        public override string ToString()
        {
            if (Value is string)
            {
                return (string)Value;
            }

            switch (SsisDataType)
            {
                case SsisDataType.Binary:
                    // Bytes become uppercase hex without separators; for example, bytes 0A 1B give
                    // "0A1B".
                    return BitConverter.ToString(ToByteArray()).Replace("-", string.Empty);
                case SsisDataType.Date:
                    // handle different format used by dates and daytimes.
                    var oleAut = ToOleAutomationDateTime();
                    var dateTime = DateTime.FromOADate(oleAut);
                    // A fractional OLE date carries a time of day, so it is printed in full. A
                    // whole number prints the short date only; for example, 2.0 shows just
                    // 1900-01-01 in the current culture's form.
                    if (oleAut != Math.Floor(oleAut))
                    {
                        return dateTime.ToString(CultureInfo.CurrentCulture);
                    }

                    return dateTime.ToShortDateString();
                case SsisDataType.DbDate:
                    return ToDateTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case SsisDataType.FileTime:
                    var date = DateTime.FromFileTimeUtc(ToFileTime());
                    return date.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
                case SsisDataType.Time:
                    return ToTimeSpan().ToString();
                case SsisDataType.TimeOfDay:
                    var timeOfDay = ToTimeSpan();
                    // The day prefix appears only for spans of at least one whole day. For
                    // example, 1.02:03:04 prints "1:2:03:04" and 02:03:04 prints "2:03:04".
                    var daysString = (timeOfDay.Days > 0)
                        ? string.Format(CultureInfo.CurrentCulture, "{0}:", timeOfDay.Days)
                        : string.Empty;
                    return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}:{3:00}", daysString, timeOfDay.Hours,
                        timeOfDay.Minutes, timeOfDay.Seconds);
                case SsisDataType.DateTime:
                    return ToDateTime().ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
                case SsisDataType.DateTime2:
                    return ToDateTime().ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                case SsisDataType.DateTimeOffset:
                    return ToDateTimeOffset().ToString("yyyy-MM-dd H:mm:ss.FFFFFFF zzz", CultureInfo.InvariantCulture);
                default:
                    // Remaining types, including numbers and Guid, use the value's own ToString.
                    // For numbers, that follows the current culture, not the invariant one.
                    return Value.ToString();
            }
        }

        /// <summary>
        /// Date values contribute only their time of day. Anything else is parsed from its text by
        /// TimeSpan.Parse, for example "01:30:00".
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
            if (Value is TimeSpan)
            {
                return (TimeSpan)Value;
            }

            if (Value is DateTime)
            {
                return ((DateTime)Value).TimeOfDay;
            }

            if (Value is DateTimeOffset)
            {
                return ((DateTimeOffset)Value).TimeOfDay;
            }

            return TimeSpan.Parse(Value.ToString());
        }

        public ushort ToUInt16()
        {
            return Convert.ToUInt16(Value, CultureInfo.InvariantCulture);
        }

        public uint ToUInt32()
        {
            return Convert.ToUInt32(Value, CultureInfo.InvariantCulture);
        }

        public ulong ToUInt64()
        {
            return Convert.ToUInt64(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Ignores the context and returns the stored value, which lets a constant act as a leaf
        /// evaluator.
        /// </summary>
        public EvaluationResult Evaluate(EvaluationContext context)
        {
            return this;
        }
    }
}
