-- The service's database: clients, their audiograms and their fittings. The service runs it once
-- on a new database file (the live one and the export template alike).

CREATE TABLE Customer_Info (
    ID TEXT PRIMARY KEY,
    Name TEXT,
    Gender TEXT,
    Birthday TEXT,
    Phone TEXT,
    Cantact TEXT,
    Address TEXT,
    Notes TEXT,
    Time TEXT,
    CreateTime TEXT
);

CREATE TABLE Listening_Info (
    CustomerID TEXT PRIMARY KEY,
    FittingEar TEXT
);

-- One audiogram curve a row: columnType HearingAir_L, HearingBone_R, MaskAir_L, Audiometry_R...
CREATE TABLE ListeningArray_Info (
    CustomerID TEXT,
    columnType TEXT,
    ArrayOne INTEGER,
    ArrayTwo INTEGER,
    ArrayThree INTEGER,
    ArrayFour INTEGER,
    ArrayFive INTEGER,
    ArrayFix INTEGER,
    ArraySeven INTEGER,
    ArrayEight INTEGER,
    PRIMARY KEY (CustomerID, columnType)
);

CREATE TABLE Personalize_Info (
    CustomerID TEXT PRIMARY KEY,
    ProductID TEXT DEFAULT '',
    TryOutUID TEXT DEFAULT '',
    SpecialFlag_L INTEGER DEFAULT 0,
    SpecialFlag_R INTEGER DEFAULT 0,
    SceneAI_L INTEGER DEFAULT 0,
    SceneAI_R INTEGER DEFAULT 0,
    Experience_Level INTEGER,
    Prescription_Formula INTEGER DEFAULT 0,
    Volume_Control INTEGER DEFAULT 1,
    Sound_Volume INTEGER DEFAULT 0,
    Usage_Statistics INTEGER DEFAULT 0
);

-- One gain or MPO curve a row: columnType GLow_L, GMid_R, GHigh_L, MPO_R...
CREATE TABLE PersonalizeArray_Info (
    CustomerID TEXT,
    columnType TEXT,
    ArrayOne INTEGER,
    ArrayTwo INTEGER,
    ArrayThree INTEGER,
    ArrayFour INTEGER,
    ArrayFive INTEGER,
    ArrayFix INTEGER,
    ArraySeven INTEGER,
    ArrayEight INTEGER,
    PRIMARY KEY (CustomerID, columnType)
);

-- One memory (mode) a row, in ModeIndex order.
CREATE TABLE PersonalizeMode_Info (
    CustomerID TEXT,
    ModeIndex INTEGER,
    Volume_L INTEGER DEFAULT 0,
    Volume_R INTEGER DEFAULT 0,
    Sharpness_L INTEGER DEFAULT 0,
    Sharpness_R INTEGER DEFAULT 0,
    OwnVoice_L INTEGER DEFAULT 0,
    OwnVoice_R INTEGER DEFAULT 0,
    LoudOptimize_L INTEGER DEFAULT 0,
    LoudOptimize_R INTEGER DEFAULT 0,
    SoftOptimize_L INTEGER DEFAULT 0,
    SoftOptimize_R INTEGER DEFAULT 0,
    VibrateOcclude_L INTEGER DEFAULT 0,
    VibrateOcclude_R INTEGER DEFAULT 0,
    Loudness_L INTEGER DEFAULT 0,
    Loudness_R INTEGER DEFAULT 0,
    Clarity_L INTEGER DEFAULT 0,
    Clarity_R INTEGER DEFAULT 0,
    Echo_L INTEGER DEFAULT 0,
    Echo_R INTEGER DEFAULT 0,
    RustlingNoise_L INTEGER DEFAULT 0,
    RustlingNoise_R INTEGER DEFAULT 0,
    Nasality_L INTEGER DEFAULT 0,
    Nasality_R INTEGER DEFAULT 0,
    BuzzingNoise_L INTEGER DEFAULT 0,
    BuzzingNoise_R INTEGER DEFAULT 0,
    FeedbackSuppress_L INTEGER DEFAULT 0,
    FeedbackSuppress_R INTEGER DEFAULT 0,
    NoiseSuppress_L INTEGER DEFAULT 0,
    NoiseSuppress_R INTEGER DEFAULT 0,
    ImpulseSuppress_L INTEGER DEFAULT 0,
    ImpulseSuppress_R INTEGER DEFAULT 0,
    WindSuppress_L INTEGER DEFAULT 0,
    WindSuppress_R INTEGER DEFAULT 0,
    MicDirection_L INTEGER DEFAULT 0,
    MicDirection_R INTEGER DEFAULT 0,
    PRIMARY KEY (CustomerID, ModeIndex)
);

-- The feedback path of one ear (ColumnType L or R) in one memory.
CREATE TABLE FeedBackArray_Info (
    CustomerID TEXT,
    ColumnType TEXT,
    Memory INTEGER DEFAULT 0,
    Array_1 REAL DEFAULT 0,
    Array_2 REAL DEFAULT 0,
    Array_3 REAL DEFAULT 0,
    Array_4 REAL DEFAULT 0,
    Array_5 REAL DEFAULT 0,
    Array_6 REAL DEFAULT 0,
    Array_7 REAL DEFAULT 0,
    Array_8 REAL DEFAULT 0,
    PRIMARY KEY (CustomerID, ColumnType, Memory)
);
