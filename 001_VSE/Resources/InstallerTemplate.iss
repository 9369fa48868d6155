
; The body of the installer script; the Installer writes its #define lines above it.
[Setup]
AppId={{#ZennoNiaAppId_raw}
AppName={#ZennoNiaAppName}
AppVerName={#ZennoNiaMyAppVerName}
AppPublisher={#ZennoNiaAppPublisher}
AppPublisherURL={#ZennoNiaAppURL}
DefaultDirName={commonappdata}\ZennoNia\{#ZennoNiaTCDir}
DisableDirPage=yes
DisableProgramGroupPage=yes
OutputDir={#ZennoNiaOutputDir}
OutputBaseFilename={#ZennoNiaOutputName}
Compression=lzma
SolidCompression=yes
#ifdef ZennoNiaLicense
LicenseFile={#ZennoNiaLicense}
#endif
#ifdef ZennoNiaReadme
InfoBeforeFile={#ZennoNiaReadme}
#endif
#ifdef ZennoNiaIcon
SetupIconFile={#ZennoNiaIcon}
#endif
#ifdef UseCustomBackground
WizardImageFile=InstallerBackground.bmp
#endif

[Files]
Source: "Effect\*"; DestDir: "{commonappdata}\ZennoNia\{#ZennoNiaTCDir}"; Flags: ignoreversion recursesubdirs createallsubdirs
