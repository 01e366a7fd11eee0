/*
 * Splits text into whitespace-separated tokens, keeping double-quoted runs as one token and
 * skipping // comments. The text can come from a file, the first lines of a file or a string. Each
 * load appends to the same token list. Callers then walk the list with a cursor that starts before
 * the first token, so Next must be called before reading. Tokens can be read as strings, numbers,
 * vectors or colors; the vector and color readers start at the current token and leave the cursor
 * on the last one they used.
 */
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;

public class TextParser
{
    List<string> m_Tokens = new List<string>();
    /// <summary>
    /// A value of -1 means before the first token, and GetToken throws while the cursor is there or
    /// past the end.
    /// </summary>
    int m_iToken = -1;
    char[] m_Buffer;
    CultureInfo m_CI;

    public TextParser()
    {
        // The culture is cloned so its number format can be changed without altering the current
        // culture.
        m_CI = (CultureInfo)CultureInfo.CurrentCulture.Clone();
        m_CI.NumberFormat.CurrencyDecimalSeparator = ".";
    }

    public void Load(string path)
    {        
        StreamReader reader = new StreamReader(path);
        string sBuffer = "";
        string sLine = "";
        while ((sLine = reader.ReadLine()) != null)
        {
            // Lines are rejoined with \n, so \r\n line endings reach the tokenizer as plain \n.
            sBuffer += sLine + "\n";
        }
        reader.Close();

        m_Buffer = sBuffer.ToCharArray();  
        
        // Analize buffer
        Analyze();
    }

    // Load only a specific number of text lines
    public void LoadLines(string path, int iLinesToRead)
    {
        StreamReader reader = new StreamReader(path);
        string sBuffer = "";
        string sLine = "";
        int iLinesReaded = 0;
        while ((sLine = reader.ReadLine()) != null)
        {
            sBuffer += sLine + "\n";
            iLinesReaded++;

            // Stop reading?
            if(iLinesReaded >= iLinesToRead)
            {
                break;
            }
        }
        reader.Close();

        m_Buffer = sBuffer.ToCharArray();

        // Analize buffer
        Analyze();
    }

    public void LoadFromBuffer(string sBuffer)
    {
        m_Buffer = sBuffer.ToCharArray();

        // Analize buffer
        Analyze();
    }

    void Analyze()
    {
        // A token longer than 4096 characters throws IndexOutOfRangeException.
        char[] sToken = new char[4096];
        int iTokenLen = 0;
        bool bDoubleQuote = false;

        for (int i = 0; i < m_Buffer.Length; i++)
        {
            // Outside quotes, // starts a comment: i moves to the line end, and that newline then
            // ends any pending token. For example, "a//b\nc" gives the tokens a and c.
            if(!bDoubleQuote && m_Buffer[i] == '/' && i < (m_Buffer.Length - 1))
            {
                if (m_Buffer[i + 1] == '/')
                {
                    // Skip line
                    while (m_Buffer[i] != '\n' && m_Buffer[i] != '\r')
                    {
                        i++;
                        if (i >= m_Buffer.Length) break;
                    }
                }
            }

            // The comment skip can move i past the end, so the loop stops here before indexing.
            if (i >= m_Buffer.Length) break;

            // An opening quote is skipped and switches to quote mode, where spaces are kept and
            // only a closing quote ends the token.
            if (!bDoubleQuote && m_Buffer[i] == '"')
            {
                bDoubleQuote = true;
                i++;
            }

            if ((!bDoubleQuote && (m_Buffer[i] == '\r' || m_Buffer[i] == '\n' || m_Buffer[i] == ' ' || m_Buffer[i] == '\t')) ||
                    (bDoubleQuote && m_Buffer[i] == '"'))
            {
                if (iTokenLen > 0)
                {
                    // For example, name "big tree" 3 gives the three tokens name, big tree and 3.
                    m_Tokens.Add(new string(sToken, 0, iTokenLen));
                    iTokenLen = 0;
                    bDoubleQuote = false;
                }

                continue;
            }
            sToken[iTokenLen] = m_Buffer[i];
            iTokenLen++;
        }

        // Flushes a final token that has no trailing whitespace, such as b in a buffer "a b".
        if (iTokenLen > 0)
        {
            m_Tokens.Add(new string(sToken, 0, iTokenLen));
        }
    }

    public bool Next()
    {
        m_iToken++;
        if (m_iToken >= m_Tokens.Count)
            return false;

        return true;
    }

    public bool Back()
    {
        // The cursor moves even when false is returned, which happens at -1 or below.
        m_iToken--;
        if (m_iToken <= -1)
            return false;

        return true;
    }

    public void Rewind()
    {
        m_iToken = -1;
    }

    /// <summary>
    /// Returns true at once if the current token already matches. Otherwise it scans forward and,
    /// if no match is found, puts the cursor back where it was.
    /// </summary>
    public bool ForwardTo(string sToken)
    {
        // Ask if the current token is equal to the target
        if(m_iToken != -1)
        {
            if(IsToken(sToken)) return true;
        }

        int iCurrentTokenID = m_iToken;
        while (Next())
        {
            if (IsToken(sToken))
                return true;
        }

        m_iToken = iCurrentTokenID;

        // If we arrived here we could not find the token
        return false;
    }

    public bool IsToken(string sText)
    {
        return sText == GetToken();
    }

    public bool IsTokenAnyCase(string sText)
    {
        return sText.Equals(GetToken(), System.StringComparison.CurrentCultureIgnoreCase);
    }

    public string GetToken()
    {
        return m_Tokens[m_iToken];
    }

    public int GetInt()
    {
        return int.Parse(GetToken());
    }

    public float GetFloat()
    {
        // The token is parsed as a double with the adjusted culture, then narrowed to float.
        return (float)double.Parse(GetToken(), System.Globalization.NumberStyles.Any, m_CI);
    }

    public int GetCurrentTokenID()
    {
        return m_iToken;
    }
    public void SetCurrentTokenID(int id)
    {
        m_iToken = id;
    }

    public Vector2 GetVector2()
    {
        // x comes from the current token and y from the next one, and the cursor ends on y.
        float x = GetFloat();
        Next();
        float y = GetFloat();
        return new Vector2(x, y);
    }

    public Vector3 GetVector3()
    {
        float x = GetFloat();
        Next();
        float y = GetFloat();
        Next();
        float z = GetFloat();
        return new Vector3(x, y, z);
    }

    public Vector4 GetVector4()
    {
        float x = GetFloat();
        Next();
        float y = GetFloat();
        Next();
        float z = GetFloat();
        Next();
        float w = GetFloat();
        return new Vector4(x, y, z, w);
    }

    public Color GetColorRGB()
    {
        // Components are read as 0-255 values and scaled to 0-1. For example, the tokens 255 128 0
        // give (1, 0.502, 0, 1).
        float r = GetFloat() / 255f;
        Next();
        float g = GetFloat() / 255f;
        Next();
        float b = GetFloat() / 255f;
        return new Color(r, g, b, 1f);
    }

    public Color GetColorRGBA()
    {
        float r = GetFloat() / 255f;
        Next();
        float g = GetFloat() / 255f;
        Next();
        float b = GetFloat() / 255f;
        Next();
        float a = GetFloat() / 255f;
        return new Color(r, g, b, a);
    }

    public void LogTokens()
    {
        for(int i = 0; i < m_Tokens.Count; i++)
        {
            Debug.Log("'" + m_Tokens[i] + "'");
        }
    }
}
