using System;

/*! \brief DefaultSaveFileException is a derived exception specific to the default save file handler
 *
 *  \details It is done as a derived exception to facilitate stacking and identification of exception sources
 */
public class DefaultSaveFileException : Exception
{
    public DefaultSaveFileException(string message) : base(message) { }
    public DefaultSaveFileException(string message, Exception inner) : base(message, inner) { }
}


/*! \brief A DefaultSaveFileFormattingException occurs when the nominal serialization
 *  routines have failed
 */
public class DefaultSaveFileFormattingException : DefaultSaveFileException
{
    public DefaultSaveFileFormattingException(string message) : base(message) { }
    public DefaultSaveFileFormattingException(string message, Exception inner) : base(message, inner) { }
}


/*! \brief A DefaultSaveFileUnformattingException occurs when the nominal deserialization
 *  routines have failed
 */
public class DefaultSaveFileUnformattingException : DefaultSaveFileException
{
    public DefaultSaveFileUnformattingException(string message) : base(message) { }
    public DefaultSaveFileUnformattingException(string message, Exception inner) : base(message, inner) { }
}


/*! \brief A DefaultSaveFileException_HeaderCorrupted occurs when the save file header
 *  can't be read during deserialization
 */
public class DefaultSaveFileException_HeaderCorrupted : DefaultSaveFileUnformattingException
{
    public DefaultSaveFileException_HeaderCorrupted(string message) : base(message) { }
    public DefaultSaveFileException_HeaderCorrupted(string message, Exception inner) : base(message, inner) { }
}
