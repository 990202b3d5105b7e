// log4net liest die Konfiguration (Abschnitt log4net der App.config des Programms) über die Attribute der Assembly,
// die das Repository als erste anfordert: hier TelnoNoLogger.GetLogger mit LogManager.GetRepository().
[assembly: log4net.Config.XmlConfigurator]
