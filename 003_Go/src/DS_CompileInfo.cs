/*
 * Records one compiled instruction for a flowchart block: an opcode byte, plus whatever is needed
 * to finish the instruction in a later fixup pass. The FU kind decides the size of the byte array.
 * NoFix2, Goto and BrRel entries get two bytes and every other kind gets one, with the opcode
 * always in byte 0. Each subclass passes its own FU kind to the base constructor and stores one
 * extra value: a second byte, a jump target, a subroutine name, a constant, a delay or a relative
 * offset. Fields that a kind does not set keep their default values.
 */
namespace Go
{
    public class CompileInfo
    {
        // ---------------------------------------
        // Data
        // ---------------------------------------
        public FU m_nFU;
        /// <summary>
        /// Byte 0 is the opcode. Byte 1 exists only for the two-byte kinds, and only CI_NoFix2
        /// fills it here; for Goto and BrRel it stays zero until fixup.
        /// </summary>
        public byte[] m_abData;
        /// <summary>
        /// The block that produced this entry.
        /// </summary>
        public FlowChartItemBase m_fcibThis;
        public string m_strGosubName;
        public float m_fDelayValue;
        public byte m_bConstValue;
        /// <summary>
        /// Signed relative branch distance, set only by CI_BrRel; the repeat-call code uses -4.
        /// </summary>
        public short m_nBranchRelative;

        /// <summary>
        /// Jump target block for Goto entries; it stays null for every other kind.
        /// </summary>
        public FlowChartItemBase m_fcibGoto;

        // ---------------------------------------
        // Constructors
        // ---------------------------------------
        public CompileInfo(FU nFU, Instr bData1, FlowChartItemBase fcibThis)
        {
            m_nFU = nFU;
            // Every kind needs at least the opcode byte.
            int nSize = 1;
            // These three kinds carry a second byte, so an index of 1 is valid only for them.
            if (m_nFU == CompileInfo.FU.NoFix2 || m_nFU == CompileInfo.FU.Goto || m_nFU == CompileInfo.FU.BrRel)
                nSize = 2;

            m_abData = new byte[nSize];
            // Instr has byte as its underlying type, so this cast keeps the opcode value
            // unchanged.
            m_abData[0] = (byte)bData1;
            m_fcibThis = fcibThis;
        }

        // ---------------------------------------
        // Fixup Unit Types
        // ---------------------------------------
        public enum FU
        {
            /// <summary>
            /// Each value names how an entry is completed; there are nine kinds, and each has one
            /// matching CI_ subclass below.
            /// </summary>
            NoFix,
            NoFix2,
            Goto,
            Gosub,
            ConstG1,
            ConstG2,
            Delay,
            ProcDef,
            BrRel,
        };

        // ---------------------------------------
        // Instructions
        // ---------------------------------------
        public enum Instr : byte
        {
            // Instruction Group 0x00
            MotorDir        = 0x00,     // xx1y1x - 2 bytes
            // Group 0x0c
            RetFromSub      = 0x0f,
            /// <summary>
            /// The trailing comments on some opcodes name the operand that the entry carries.
            /// </summary>
            OutputOn        = 0x10,     // port constant
            OutputOff       = 0x18,     // port constant
            Delay           = 0x20,     // x1x - delay constant
            BranchIfIPOn    = 0x30,     // offset constant
            BranchAlways    = 0x38,     // offset constant
            BranchAeqB      = 0x39,     // offset constant
            BranchAltB      = 0x3a,     // offset constant
            BranchAgtB      = 0x3b,     // offset constant
            LetUeq0         = 0x3c,
            LetVeq0         = 0x3d,
            Stop            = 0x3e,
            StopAll         = 0x3f,
            NOP             = 0x40,
            LetBeqX         = 0x41,
            LetBeqY         = 0x42,
            LetBeqM         = 0x43,
            LetBeqConst     = 0x40,     // const
            LetXeqXpA       = 0x50,
            LetXeqXpB       = 0x51,
            LetXeqXmA       = 0x52,
            LetXeqXmB       = 0x53,
            LetYeqYpA       = 0x54,
            LetYeqYpB       = 0x55,
            LetYeqYmA       = 0x56,
            LetYeqYmB       = 0x57,
            LetUeqUp1       = 0x58,
            LetUeqUm1       = 0x5a,
            LetVeqVp1       = 0x5c,
            LetVeqVm1       = 0x5e,
            LetXeqConst     = 0x60,     // const
            LetYeqConst     = 0x70,     // const
            LetAeqX         = 0x81,
            LetAeqY         = 0x82,
            LetAeqU         = 0x83,
            LetAeqV         = 0x84,
            LetAeqConst     = 0x80,     // const
            GoSub           = 0x90,     // subaddr2 - 2 bytes
            MotorAPower     = 0xa0,     // 1010abcd
            MotorBPower     = 0xb0,     // 1011abcd
            LetAeqVal1      = 0xc0,     // 1100abcd
            LetAeqVal2      = 0xc1,     // same
            LetAeqVal3      = 0xc2,
            LetAeqVal4      = 0xc3,
            LetBeqVal1      = 0xc4,
            LetBeqVal2      = 0xc5,
            LetBeqVal3      = 0xc6,
            LetBeqVal4      = 0xc7,
            IN              = 0xce,     // IN out
            OUT             = 0xcf,     // OUT variable
            MotorCPower     = 0xd0,     // 1101abcd
            MotorDPower     = 0xe0,     // 1110abcd
            FastDelay       = 0xf0,     // x11
        };
    };
    // ---------------------------------------
    // Inherited Classes
    // ---------------------------------------
    public class CI_NoFix : CompileInfo
    {
        public CI_NoFix(Instr bData1, FlowChartItemBase fcibThis)
            : base(FU.NoFix, bData1, fcibThis)
        {
        }
    }
    /// <summary>
    /// A two-byte entry whose second byte is known at construction time, so it needs no lookup
    /// later.
    /// </summary>
    public class CI_NoFix2 : CompileInfo
    {
        public CI_NoFix2(Instr bData1, byte bData2, FlowChartItemBase fcibThis)
            : base(FU.NoFix2, bData1, fcibThis)
        {
            // Safe to write because the base constructor sized NoFix2 entries at two bytes.
            m_abData[1] = bData2;
        }
    }
    public class CI_Goto : CompileInfo
    {
        public CI_Goto(Instr bData1, FlowChartItemBase fcibThis, FlowChartItemBase fcibGoto)
            : base(FU.Goto, bData1, fcibThis)
        {
            // The target block is kept as an object reference; the Goto kind gives this entry two
            // bytes.
            m_fcibGoto = fcibGoto;
        }
    }
    public class CI_Gosub : CompileInfo
    {
        public CI_Gosub(Instr bData1, FlowChartItemBase fcibThis, string strGosubName)
            : base(FU.Gosub, bData1, fcibThis)
        {
            // The subroutine is referenced by name, not by block, so it can be matched to its
            // definition later.
            m_strGosubName = strGosubName;
        }
    }
    public class CI_ConstG1 : CompileInfo
    {
        public CI_ConstG1(Instr bData1, FlowChartItemBase fcibThis, byte bConst)
            : base(FU.ConstG1, bData1, fcibThis)
        {
            // Stored apart from m_abData; a ConstG1 entry holds only the opcode byte.
            m_bConstValue = bConst;
        }
    }
    public class CI_ConstG2 : CompileInfo
    {
        public CI_ConstG2(Instr bData1, FlowChartItemBase fcibThis, byte bConst)
            : base(FU.ConstG2, bData1, fcibThis)
        {
            // Same layout as ConstG1, but the FU kind differs, so the two can be encoded
            // differently.
            m_bConstValue = bConst;
        }
    }
    public class CI_Delay : CompileInfo
    {
        public CI_Delay(Instr bData1, FlowChartItemBase fcibThis, float fDelay)
            : base(FU.Delay, bData1, fcibThis)
        {
            // The delay is kept in seconds as a float for later conversion.
            m_fDelayValue = fDelay;
        }
    }
    public class CI_ProcDef : CompileInfo
    {
        /// <summary>
        /// Marks a procedure definition point with a one-byte NOP opcode and no operand.
        /// </summary>
        public CI_ProcDef(FlowChartItemBase fcibThis)
            : base(FU.ProcDef, Instr.NOP, fcibThis)
        {
        }
    }
    public class CI_BrRel : CompileInfo
    {
        public CI_BrRel(Instr bData1, FlowChartItemBase fcibThis, short nOffset)
            : base(FU.BrRel, bData1, fcibThis)
        {
            // Stored separately; the entry's second byte stays zero here.
            m_nBranchRelative = nOffset;
        }
    }
}
