/*
 * Data types for an authentication payload: a response carries an array of users and an info
 * string.
 */
using System;
using UnityEngine;

[Serializable]
public class AuthResponse
{
	public AuthUser[] data;

	public string info;
}
[Serializable]
public class AuthUser
{
	public string token = string.Empty;

	public string name = string.Empty;

	public string hw_type = string.Empty;

	/// <summary>
	/// Starts at 7, and the strings start empty, so an object built without these values does not
	/// hold null strings.
	/// </summary>
	public int status = 7;

	public int role_id;

	public string role = string.Empty;

	public string franch_email = string.Empty;

	public int course_id;

	public int notification;

	public int id;

    public float balance;
}
