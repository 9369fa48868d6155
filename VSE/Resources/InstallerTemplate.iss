
; The body of the installer script; the Installer writes its #define lines above it.
; The id holds one "{", which Inno reads as a constant's start: doubled here.
#define ZennoNiaAppId "{" + ZennoNiaAppId_raw

[Setup]
AppId={#ZennoNiaAppId}
AppName={#ZennoNiaAppName}
AppVerName={#ZennoNiaMyAppVerName}
AppPublisher={#ZennoNiaAppPublisher}
AppPublisherURL={#ZennoNiaAppURL}
AppSupportURL={#ZennoNiaAppURL}
DefaultDirName={commonappdata}\{#ZennoNiaAppPublisher}\{#ZennoNiaAppName}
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
Source: "Effect\*"; DestDir: "{commonappdata}\ZennoNia\TriCaster\{#ZennoNiaTCDir}"; Flags: ignoreversion recursesubdirs createallsubdirs
